/*
 * Rebuilds the local SQLite fixture goal event table from SQL Server, loading events for a given
 * calendar season. The shared service drops and recreates the table before the goal event service
 * loads rows for calendarSeasonId, and the loaded rows are returned.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FixtureGoalEventService : ISyncSqliteFromSql_FixtureGoalEventService
    {
        readonly ISqliteFixtureGoalEventService _sqliteFixtureGoalEventService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FixtureGoalEventService(
            ISqliteFixtureGoalEventService sqliteFixtureGoalEventService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFixtureGoalEventService = sqliteFixtureGoalEventService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteFixtureGoalEvent>> RecreateAndLoadSqliteFixtureGoalEventsByCalendarSeasonIdAsync(int calendarSeasonId)
        {
            // Because the drop runs first, a load failure leaves no goal events from earlier syncs
            // in the table.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFixtureGoalEvent>().ConfigureAwait(false);
            return await _sqliteFixtureGoalEventService.LoadSqliteFixtureGoalEventsFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);

        }
    }

}
