/*
 * Maps local penalty stroke events to server rows, then sends those marked "Add" as an upsert
 * batch followed by those marked "Delete" as a delete batch. A process-wide single-slot lock makes
 * overlapping calls return false at once instead of waiting.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_FixturePenaltyStrokeEventService: ISyncSqliteToSql_FixturePenaltyStrokeEventService
{
    private readonly ISqlServerFixturePenaltyStrokeEventService _sqlServerFixturePenaltyStrokeEventService;
    private readonly MapperService _mapperService;
    private static readonly SemaphoreSlim _syncLock = new(1, 1);

    public SyncSqliteToSql_FixturePenaltyStrokeEventService(ISqlServerFixturePenaltyStrokeEventService sqlServerFixturePenaltyStrokeEventService, MapperService mapperService)
    {
        _sqlServerFixturePenaltyStrokeEventService = sqlServerFixturePenaltyStrokeEventService;
        _mapperService=mapperService;
    }

    public async Task<bool> SyncUpFixturePenaltyStrokeEventsBulkAsync(IList<SqliteFixturePenaltyStrokeEvent> penaltyStrokeEvents)
    {
        ArgumentNullException.ThrowIfNull(penaltyStrokeEvents);
        if (penaltyStrokeEvents.Count == 0)
            return true;

        if (!await _syncLock.WaitAsync(0))
            return false;

        try
        {
            // Action matching below is exact and case-sensitive; rows with any other action value
            // are mapped but neither upserted nor deleted.
            var serverEvents = penaltyStrokeEvents
                .Select(e => _mapperService.MapSqliteToSqlServerFixturePenaltyStrokeEvent(e))
                .ToList();

            // Upsert "Add" events
            var upserts = serverEvents
                .Where(e => e.Action == "Add")
                .ToList();
            if (upserts.Any())
            {
                // The boolean result of the upsert is not checked; only an exception changes the
                // outcome, and an exception here also skips the delete step.
                await _sqlServerFixturePenaltyStrokeEventService
                    .UpsertSqlServerFixturePenaltyStrokeEventsAsync(upserts);
            }

            // Delete "Delete" events (bulk delete remote)
            var deletes = serverEvents
                .Where(e => e.Action == "Delete")
                .ToList();
            if (deletes.Any())
            {
                await _sqlServerFixturePenaltyStrokeEventService
                    .DeleteSqlServerFixturePenaltyStrokeEventsAsync(deletes);
            }

            // True means both steps completed without throwing, even if the server service
            // reported false for either.
            return true;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[SyncSqliteToSql_FixturePenaltyStrokeEvent] Error: {ex.Message}");
            return false;
        }
        finally
        {
            // Reached only after a successful WaitAsync, so each release matches an acquire.
            _syncLock.Release();
        }
    }
}
