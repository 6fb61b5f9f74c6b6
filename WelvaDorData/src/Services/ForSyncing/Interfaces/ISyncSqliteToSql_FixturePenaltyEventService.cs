/*
 * Declares one bool-returning async operation that takes a list of Sqlite penalty events.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_FixturePenaltyEventService
{
    Task<bool> SyncUpFixturePenaltyEventsBulkAsync(IList<SqliteFixturePenaltyEvent> penaltyEvents);
}
