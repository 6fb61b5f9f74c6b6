using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFixturePenaltyCornerEventService : SqlServerApiServiceBase, ISqlServerFixturePenaltyCornerEventService
{
    public SqlServerFixturePenaltyCornerEventService(HttpClient http, IConfiguration config) : base(http, config) { }

    public Task<IEnumerable<SqlServerFixturePenaltyCornerEventView>> GetSqlServerFixturePenaltyCornerEventsFromApiAsync(int calendarSeasonId) =>
        GetListAsync<SqlServerFixturePenaltyCornerEventView>($"FixturePenaltyCornerEvent/GetFixturePenaltyCornerEvents?calendarSeasonId={calendarSeasonId}");

    /// <summary>
    /// The events are enumerated once into a list before the POST.
    /// </summary>
    public Task<bool> UpsertSqlServerFixturePenaltyCornerEventsAsync(IEnumerable<SqlServerFixturePenaltyCornerEventView> penaltyCornerEvents) =>
        SendAsync(HttpMethod.Post, "FixturePenaltyCornerEvent/UpsertFixturePenaltyCornerEvents", penaltyCornerEvents.ToList());

    /// <summary>
    /// Deletes a single event by id through DELETE with no body, while cards and goals post their
    /// matching fields.
    /// </summary>
    public Task<bool> DeleteSqlServerFixturePenaltyCornerEventAsync(int fixturePenaltyCornerEventId) =>
        SendAsync(HttpMethod.Delete, $"FixturePenaltyCornerEvent/DeleteFixturePenaltyCornerEvent?fixturePenaltyCornerEventId={fixturePenaltyCornerEventId}", null);
}
