/*
 * Rebuilds the local SQLite fixture penalty stroke event table from SQL Server for the given
 * calendar season. Its one method awaits the shared drop-and-recreate step, then has the penalty
 * stroke event service load events for calendarSeasonId and returns them. The method is an
 * explicit interface implementation, reachable only through an
 * ISyncSqliteFromSql_FixturePenaltyStrokeEventService reference.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FixturePenaltyStrokeEventService : ISyncSqliteFromSql_FixturePenaltyStrokeEventService
    {
        readonly ISqliteFixturePenaltyStrokeEventService _sqliteFixturePenaltyStrokeEventService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FixturePenaltyStrokeEventService(
            ISqliteFixturePenaltyStrokeEventService sqliteFixturePenaltyStrokeEventService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFixturePenaltyStrokeEventService = sqliteFixturePenaltyStrokeEventService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        async Task<IEnumerable<SqliteFixturePenaltyStrokeEvent>> ISyncSqliteFromSql_FixturePenaltyStrokeEventService.RecreateAndLoadSqliteFixturePenaltyStrokeEventsByCalendarSeasonIdAsync(int calendarSeasonId)
        {
            // Dropping first keeps earlier penalty stroke events out of the table; if the load
            // then throws, those earlier events are not restored.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFixturePenaltyStrokeEvent>().ConfigureAwait(false);
            return await _sqliteFixturePenaltyStrokeEventService.LoadSqliteFixturePenaltyStrokeEventsFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
        }
    }

}
