/*
 * Declares one bool-returning async operation that takes a list of Sqlite penalty stroke events.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_FixturePenaltyStrokeEventService
{
    Task<bool> SyncUpFixturePenaltyStrokeEventsBulkAsync(
        IList<SqliteFixturePenaltyStrokeEvent> penaltyStrokeEvents);
}
