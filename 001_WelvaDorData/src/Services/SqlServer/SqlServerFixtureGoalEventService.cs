using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFixtureGoalEventService : SqlServerApiServiceBase, ISqlServerFixtureGoalEventService
{
    public SqlServerFixtureGoalEventService(HttpClient http, IConfiguration config) : base(http, config) { }

    public Task<IEnumerable<SqlServerFixtureGoalEventView>> GetSqlServerFixtureGoalEventsFromApiAsync(int calendarSeasonId) =>
        GetListAsync<SqlServerFixtureGoalEventView>($"FixtureGoalEvent/GetFixtureGoalEvents?calendarSeasonId={calendarSeasonId}");

    public Task<bool> UpsertSqlServerFixtureGoalEventsAsync(IEnumerable<SqlServerFixtureGoalEventView> goalEvents) =>
        SendAsync(HttpMethod.Post, "FixtureGoalEvent/UpsertFixtureGoalEvents", goalEvents.ToList());

    public Task<bool> DeleteSqlServerFixtureGoalEventsAsync(IList<SqlServerFixtureGoalEventView> goalEvents) =>
        SendAsync(HttpMethod.Post, "FixtureGoalEvent/DeleteFixtureGoalEvents", goalEvents);
}
