/*
 * Maps local penalty corner events to server rows and upserts them in one batch, allowing only one
 * such sync at a time across all instances of this service.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_FixturePenaltyCornerEventService: ISyncSqliteToSql_FixturePenaltyCornerEventService
{
    private readonly ISqlServerFixturePenaltyCornerEventService _sqlServerFixturePenaltyCornerEventService;
    private readonly MapperService _mapperService;
    /// <summary>
    /// Static, so the single slot is shared by every instance of this service.
    /// </summary>
    private static readonly SemaphoreSlim _syncLock = new(1, 1);

    public SyncSqliteToSql_FixturePenaltyCornerEventService(ISqlServerFixturePenaltyCornerEventService sqlServerFixturePenaltyCornerEventService, MapperService mapperService)
    {
        _sqlServerFixturePenaltyCornerEventService = sqlServerFixturePenaltyCornerEventService;
        _mapperService=mapperService;
    }

    public async Task<bool> SyncUpFixturePenaltyCornerEventsBulkAsync(IList<SqliteFixturePenaltyCornerEvent> penaltyCornerEvents)
    {
        ArgumentNullException.ThrowIfNull(penaltyCornerEvents);
        if (penaltyCornerEvents.Count == 0)
            return true;

        // WaitAsync(0) does not wait: if another sync holds the slot, this call returns false at
        // once. Because it returns before the try, Release is never called for it.
        if (!await _syncLock.WaitAsync(0))
            return false;

        try
        {
            // Mapping sits inside the try, so a mapper exception is logged and returns false, and
            // the slot is still released.
            var serverEvents = penaltyCornerEvents
                .Select(e => _mapperService.MapSqliteToSqlServerFixturePenaltyCornerEvent(e))
                .ToList();

            return await _sqlServerFixturePenaltyCornerEventService
                .UpsertSqlServerFixturePenaltyCornerEventsAsync(serverEvents)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[SyncSqliteToSql_FixturePenaltyCornerEvent] Error: {ex.Message}");
            return false;
        }
        finally
        {
            _syncLock.Release();
        }
    }
}
