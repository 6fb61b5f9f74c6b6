using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFixtureGoalEventService : SqlServerApiServiceBase, ISqlServerFixtureGoalEventService
{
    public SqlServerFixtureGoalEventService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// Reads all goal events of one season in one call.
    /// </summary>
    public Task<IEnumerable<SqlServerFixtureGoalEventView>> GetSqlServerFixtureGoalEventsFromApiAsync(int calendarSeasonId) =>
        GetListAsync<SqlServerFixtureGoalEventView>($"FixtureGoalEvent/GetFixtureGoalEvents?calendarSeasonId={calendarSeasonId}");

    /// <summary>
    /// ToList enumerates the sequence once before it is sent. Deletion matches on CreatedDateTime,
    /// not RecordedAt as cards do.
    /// </summary>
    public Task<bool> UpsertSqlServerFixtureGoalEventsAsync(IEnumerable<SqlServerFixtureGoalEventView> goalEvents) =>
        SendAsync(HttpMethod.Post, "FixtureGoalEvent/UpsertFixtureGoalEvents", goalEvents.ToList());

    // A goal is deleted by what its caller matches it on: fixture, member, league, side, recorded time, type and goal time.
    public Task<bool> DeleteSqlServerFixtureGoalEventsAsync(IList<SqlServerFixtureGoalEventView> goalEvents) =>
        SendAsync(HttpMethod.Post, "FixtureGoalEvent/DeleteFixtureGoalEvents",
            goalEvents.Select(e => new { e.FederationFixtureId, e.AffiliateMemberV1Id, e.AffiliateLeagueV1Id, e.IsHomeTeam, e.CreatedDateTime, e.GoalTypeId, e.GoalTime }).ToList());
}
