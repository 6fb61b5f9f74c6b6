/*
 * Rebuilds the local SQLite fixture penalty event table from SQL Server for the given calendar
 * season. The method awaits the shared drop-and-recreate step, then has the penalty event service
 * load events for calendarSeasonId and returns them. As an explicit interface implementation, it
 * is reachable only through an ISyncSqliteFromSql_FixturePenaltyEventService reference.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FixturePenaltyEventService : ISyncSqliteFromSql_FixturePenaltyEventService
    {
        readonly ISqliteFixturePenaltyEventService _sqliteFixturePenaltyEventService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FixturePenaltyEventService(
            ISqliteFixturePenaltyEventService sqliteFixturePenaltyEventService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFixturePenaltyEventService = sqliteFixturePenaltyEventService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        async Task<IEnumerable<SqliteFixturePenaltyEvent>> ISyncSqliteFromSql_FixturePenaltyEventService.RecreateAndLoadSqliteFixturePenaltyEventsByCalendarSeasonIdAsync(int calendarSeasonId)
        {
            // The drop must finish before loading so old penalty events cannot remain beside new
            // ones.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFixturePenaltyEvent>().ConfigureAwait(false);
            return await _sqliteFixturePenaltyEventService.LoadSqliteFixturePenaltyEventsFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
        }
    }

}
