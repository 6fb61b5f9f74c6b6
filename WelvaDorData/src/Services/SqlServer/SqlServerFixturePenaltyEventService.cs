using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFixturePenaltyEventService : SqlServerApiServiceBase, ISqlServerFixturePenaltyEventService
{
    public SqlServerFixturePenaltyEventService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// Reads all penalty events of one season in a single call.
    /// </summary>
    public Task<IEnumerable<SqlServerFixturePenaltyEventView>> GetSqlServerFixturePenaltyEventsFromApiAsync(int calendarSeasonId) =>
        GetListAsync<SqlServerFixturePenaltyEventView>($"FixturePenaltyEvent/GetFixturePenaltyEvents?calendarSeasonId={calendarSeasonId}");

    /// <summary>
    /// The sequence is turned into a list once before sending. This service has no delete.
    /// </summary>
    public Task<bool> UpsertSqlServerFixturePenaltyEventsAsync(IEnumerable<SqlServerFixturePenaltyEventView> penaltyEvents) =>
        SendAsync(HttpMethod.Post, "FixturePenaltyEvent/UpsertFixturePenaltyEvents", penaltyEvents.ToList());
}
