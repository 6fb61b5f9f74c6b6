/*
 * Declares two bool-returning async operations that each take a list of Sqlite card events: a
 * sync-up and a delete from the server.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_FixtureCardEventService
{
    Task<bool> SyncUpFixtureCardEventsBulkAsync(IList<SqliteFixtureCardEvent> cardEvents);
    Task<bool> DeleteFixtureCardEventsFromServerAsync(IList<SqliteFixtureCardEvent> cardEvents);
}
