/*
 * Rebuilds the local SQLite fixture card event table from SQL Server, loading events for the given
 * calendar season. The method drops and recreates the table through the shared service, then has
 * the card event service load events for calendarSeasonId and returns them. It is implemented
 * explicitly on the interface, so it can only be called through an
 * ISyncSqliteFromSql_FixtureCardEventService reference, not through the class type.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FixtureCardEventService : ISyncSqliteFromSql_FixtureCardEventService
    {
        readonly ISqliteFixtureCardEventService _sqliteFixtureCardEventService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FixtureCardEventService(
            ISqliteFixtureCardEventService sqliteFixtureCardEventService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFixtureCardEventService = sqliteFixtureCardEventService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        async Task<IEnumerable<SqliteFixtureCardEvent>> ISyncSqliteFromSql_FixtureCardEventService.RecreateAndLoadSqliteFixtureCardEventsByCalendarSeasonIdAsync(int calendarSeasonId)
        {
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFixtureCardEvent>().ConfigureAwait(false);
            return await _sqliteFixtureCardEventService.LoadSqliteFixtureCardEventsFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);

        }
    }

}
