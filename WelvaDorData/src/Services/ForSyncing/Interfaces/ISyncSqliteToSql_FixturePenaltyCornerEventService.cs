/*
 * Declares one bool-returning async operation that takes a list of Sqlite penalty corner events.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_FixturePenaltyCornerEventService
{
    Task<bool> SyncUpFixturePenaltyCornerEventsBulkAsync(
        IList<SqliteFixturePenaltyCornerEvent> penaltyCornerEvents);
}
