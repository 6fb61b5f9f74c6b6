/*
 * Implements ISyncSqliteFromSql_CalendarSeasonService by emptying the local SQLite calendar-season
 * table, then refilling it from the server through the calendar-season service. The loaded seasons
 * are returned to the caller.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services.ForSyncing.ToSqlServer
{
    public class SyncSqlServerFromSqlite_MemberRoleService : ISyncSqliteFromSql_CalendarSeasonService
    {
        private readonly ISqliteCalendarSeasonService _sqliteCalendarSeasonService;
        private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqlServerFromSqlite_MemberRoleService(
            ISqliteCalendarSeasonService sqliteCalendarSeasonService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteCalendarSeasonService = sqliteCalendarSeasonService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteCalendarSeason>> RecreateAndLoadSqliteCalendarSeasonsAsync()
        {
            // The drop and recreate must finish before loading so the new rows aren't wiped. Any
            // existing rows are lost even if the load that follows fails.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteCalendarSeason>().ConfigureAwait(false);

            return await _sqliteCalendarSeasonService.LoadSqliteCalendarSeasonsFromSqlServerAsync().ConfigureAwait(false);
        }
    }
}
