/*
 * Pushes locally stored fixture goal events to the SQL Server side through an injected server
 * service, either as an upsert batch or as a delete batch. Both methods throw on null, treat an
 * empty list as success, and turn any exception from the server call into a logged false. Callers
 * therefore get true only when the server service itself returned true.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_FixtureGoalEventService
    : ISyncSqliteToSql_FixtureGoalEventService
{
    private readonly ISqlServerFixtureGoalEventService _sqlServerFixtureGoalEventService;
    private readonly MapperService _mapperService;

    public SyncSqliteToSql_FixtureGoalEventService(
        ISqlServerFixtureGoalEventService sqlServerFixtureGoalEventService,
        MapperService mapperService)
    {
        _sqlServerFixtureGoalEventService = sqlServerFixtureGoalEventService;
        _mapperService = mapperService;
    }

    public async Task<bool> SyncUpFixtureGoalEventsBulkAsync(
        IList<SqliteFixtureGoalEvent> goalEvents)
    {
        ArgumentNullException.ThrowIfNull(goalEvents);
        if (goalEvents.Count == 0)
            return true;

        // Mapping runs outside the try block, so an exception from the mapper reaches the caller
        // instead of becoming false.
        var serverEvents = goalEvents
            .Select(e =>
            {
                var dto = _mapperService.MapSqliteToSqlServerFixtureGoalEvent(e);
                dto.FixtureMemberId = null;
                // Every row reaches the upsert with a goal event id of 0 and no member id,
                // whatever the local row held.
                dto.FixtureGoalEventId = 0;
                return dto;
            })
            .ToList();

        try
        {
            return await _sqlServerFixtureGoalEventService
                .UpsertSqlServerFixtureGoalEventsAsync(serverEvents)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The failure is only written to the console; the caller sees the same false it would
            // get from an unsuccessful upsert.
            System.Console.WriteLine($"[SyncSqliteToSql_FixtureGoalEvent] Error: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Unlike the upsert path, this builds the server rows here. Like the upsert, it sends no
    /// FixtureMemberId, a local key the server never got. RecordedAt is sent as CreatedDateTime.
    /// </summary>
    public async Task<bool> DeleteFixtureGoalEventsFromServerAsync(IList<SqliteFixtureGoalEvent> goalEvents)
    {
        ArgumentNullException.ThrowIfNull(goalEvents);
        if (goalEvents.Count == 0)
            return true;

        // Only these seven fields are set; any other field of the view keeps its default value.
        var serverEvents = goalEvents.Select(e => new Models.SqlServer.SqlServerFixtureGoalEventView()
        {
            FederationFixtureId = e.FederationFixtureId,
            AffiliateMemberV1Id = e.AffiliateMemberV1Id,
            AffiliateLeagueV1Id = e.AffiliateLeagueV1Id,
            IsHomeTeam = e.IsHomeTeam,
            CreatedDateTime = e.RecordedAt,
            GoalTypeId = e.GoalTypeId,
            GoalTime = e.GoalTime
        }).ToList();

        try
        {
            return await _sqlServerFixtureGoalEventService
                .DeleteSqlServerFixtureGoalEventsAsync(serverEvents)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[SyncSqliteToSql_FixtureGoalEvent] Delete error: {ex.Message}");
            return false;
        }
    }
}
