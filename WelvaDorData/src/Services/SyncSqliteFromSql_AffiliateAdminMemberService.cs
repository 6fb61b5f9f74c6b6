/*
 * Rebuilds the local SQLite affiliate admin member table from SQL Server. Both methods run the
 * same two steps in order: the shared drop-and-recreate service replaces the table, then the
 * member service loads rows and its result is returned unchanged. The drop is awaited before
 * loading starts, so rows from an earlier sync cannot mix with the new ones; if the load throws,
 * the earlier rows are already gone.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_AffiliateAdminMemberService : ISyncSqliteFromSql_AffiliateAdminMemberService
    {
        readonly ISqliteAffiliateAdminMemberService _sqliteAffiliateAdminMemberService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        /// <summary>
        /// Both collaborators are passed in here and kept for the life of the instance.
        /// </summary>
        public SyncSqliteFromSql_AffiliateAdminMemberService(
            ISqliteAffiliateAdminMemberService sqliteAffiliateAdminMemberService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteAffiliateAdminMemberService = sqliteAffiliateAdminMemberService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        /// <summary>
        /// calendarSeasonId is passed through to the loader as its first argument.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateAdminMember>> RecreateAndLoadSqliteAffiliateAdminMembersAsync(int calendarSeasonId, string userEmail)
        {
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateAdminMember>().ConfigureAwait(false);
            // userEmail goes to the loader unchanged alongside calendarSeasonId; no filtering
            // happens at this level.
            return await _sqliteAffiliateAdminMemberService.LoadSqliteAffiliateAdminMembersFromSqlServerAsync(calendarSeasonId, userEmail).ConfigureAwait(false);

        }
        /// <summary>
        /// Drops the member table, then loads members with no season or user filter.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateAdminMember>> RecreateAndLoadSqliteAffiliateAdminsAsync()
        {
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateAdminMember>().ConfigureAwait(false);
            return await _sqliteAffiliateAdminMemberService.LoadSqliteAffiliateAdminMembersFromSqlServerAsync().ConfigureAwait(false);
        }
    }
}
