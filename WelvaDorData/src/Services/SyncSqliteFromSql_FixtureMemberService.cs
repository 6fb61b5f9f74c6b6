/*
 * Rebuilds the local SQLite fixture member table from SQL Server for the given calendar season.
 * The method awaits the shared drop-and-recreate step, then passes calendarSeasonId to the fixture
 * member service's loader and returns its rows.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FixtureMemberService : ISyncSqliteFromSql_FixtureMemberService
    {
        readonly ISqliteFixtureMemberService _sqliteFixtureMemberService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FixtureMemberService(
            ISqliteFixtureMemberService sqliteFixtureMemberService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFixtureMemberService = sqliteFixtureMemberService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteFixtureMember>> RecreateAndLoadSqliteFixtureMembersByCalendarSeasonIdAsync(int calendarSeasonId)
        {
            // The table is emptied before loading, so loaded members replace earlier ones rather
            // than adding to them; if loading fails, the earlier members are gone.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFixtureMember>().ConfigureAwait(false);
            return await _sqliteFixtureMemberService.LoadSqliteFixtureMembersFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
        }
    }

}
