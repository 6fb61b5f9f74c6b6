/*
 * Rebuilds the local SQLite fixture penalty corner event table from SQL Server for the given
 * calendar season. Its one method awaits the shared drop-and-recreate step, then has the penalty
 * corner event service load events for calendarSeasonId and returns them. The method is an
 * explicit interface implementation, reachable only through an
 * ISyncSqliteFromSql_FixturePenaltyCornerEventService reference.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FixturePenaltyCornerEventService : ISyncSqliteFromSql_FixturePenaltyCornerEventService
    {
        readonly ISqliteFixturePenaltyCornerEventService _sqliteFixturePenaltyCornerEventService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FixturePenaltyCornerEventService(
            ISqliteFixturePenaltyCornerEventService sqliteFixturePenaltyCornerEventService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFixturePenaltyCornerEventService = sqliteFixturePenaltyCornerEventService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        async Task<IEnumerable<SqliteFixturePenaltyCornerEvent>> ISyncSqliteFromSql_FixturePenaltyCornerEventService.RecreateAndLoadSqliteFixturePenaltyCornerEventsByCalendarSeasonIdAsync(int calendarSeasonId)
        {
            // Dropping first keeps earlier penalty corner events out of the result, and a load
            // failure after it leaves the table without them.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFixturePenaltyCornerEvent>().ConfigureAwait(false);
            return await _sqliteFixturePenaltyCornerEventService.LoadSqliteFixturePenaltyCornerEventsFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
        }
    }

}
