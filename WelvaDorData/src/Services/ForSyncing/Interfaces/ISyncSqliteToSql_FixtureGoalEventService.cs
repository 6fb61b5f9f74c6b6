/*
 * Declares two bool-returning async operations that each take a list of Sqlite goal events: a
 * sync-up and a delete from the server.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_FixtureGoalEventService
{
    Task<bool> SyncUpFixtureGoalEventsBulkAsync(IList<SqliteFixtureGoalEvent> goalEvents);
    Task<bool> DeleteFixtureGoalEventsFromServerAsync(IList<SqliteFixtureGoalEvent> goalEvents);
}
