/*
 * Rebuilds the SqliteCurrentSeasonMember table in the local SQLite store and refills it from SQL
 * Server for one season and user. The method first awaits the drop-and-recreate of that table. It
 * then passes the season id, user email and role unchanged to the member service's load and
 * returns its result.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_MemberService : ISyncSqliteFromSql_MemberService
    {
        private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
        private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_MemberService(ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        /// <summary>
        /// This is an explicit interface implementation, so the method can be called only through
        /// an ISyncSqliteFromSql_MemberService reference, not through the class type.
        /// </summary>
        async Task<IEnumerable<SqliteCurrentSeasonMember>> ISyncSqliteFromSql_MemberService.RecreateAndLoadSqliteMembersAsync(
            int calendarSeasonId, string userEmail, string userRole)
        {
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteCurrentSeasonMember>()
                .ConfigureAwait(false);

            return await _sqliteCurrentSeasonMemberService.LoadSqliteCurrentSeasonMembersFromSqlServerAsync(
                calendarSeasonId, userEmail, userRole).ConfigureAwait(false);
        }
    }
}
