/*
 * Maps local penalty events to server rows and hands them to the server service as one upsert
 * batch. It returns that service's result, true for an empty list, and false after logging any
 * exception from the upsert.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_FixturePenaltyEventService: ISyncSqliteToSql_FixturePenaltyEventService
{
    private readonly ISqlServerFixturePenaltyEventService _sqlServerFixturePenaltyEventService;
    private readonly MapperService _mapperService;

    public SyncSqliteToSql_FixturePenaltyEventService(ISqlServerFixturePenaltyEventService sqlServerFixturePenaltyEventService, MapperService mapperService)
    {
        _sqlServerFixturePenaltyEventService = sqlServerFixturePenaltyEventService;
        _mapperService=mapperService;
    }

    public async Task<bool> SyncUpFixturePenaltyEventsBulkAsync(IList<SqliteFixturePenaltyEvent> penaltyEvents)
    {
        ArgumentNullException.ThrowIfNull(penaltyEvents);
        if (penaltyEvents.Count == 0)
            return true;

        // Mapping is outside the try, so a mapper exception reaches the caller rather than
        // becoming false. No lock is taken, so concurrent calls can run together.
        var serverEvents = penaltyEvents
            .Select(e => _mapperService.MapSqliteToSqlServerFixturePenaltyEvent(e))
            .ToList();

        try
        {
            return await _sqlServerFixturePenaltyEventService
                .UpsertSqlServerFixturePenaltyEventsAsync(serverEvents)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[SyncSqliteToSql_FixturePenaltyEvent] Error: {ex.Message}");
            return false;
        }
    }
}
