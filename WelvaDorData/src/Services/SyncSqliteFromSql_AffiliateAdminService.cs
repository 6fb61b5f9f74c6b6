/*
 * Rebuilds two local SQLite tables from SQL Server: affiliate admins and calendar season affiliate
 * admins. Every method drops and recreates its table through the shared service before asking the
 * matching loader for rows, then returns the loader's result. The four admin overloads differ only
 * in which loader overload they reach: season id, none, season id with email, or email alone. The
 * calendar season method drops only its own table, so reloading admins leaves that table as it
 * was, and the reverse.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_AffiliateAdminService : ISyncSqliteFromSql_AffiliateAdminService
    {
        readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;
        /// <summary>
        /// Loader for the calendar season affiliate admin table, used only by
        /// RecreateAndLoadSqliteCalendarSeasonAffiliateAdminsAsync.
        /// </summary>
        readonly ISqliteCalendarSeasonAffiliateAdminService _sqliteCalendarSeasonAffiliateAdminService;

        public SyncSqliteFromSql_AffiliateAdminService(
            ISqliteAffiliateAdminService sqliteAffiliateAdminService,
            ISqliteCalendarSeasonAffiliateAdminService sqliteCalendarSeasonAffiliateAdminService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteAffiliateAdminService = sqliteAffiliateAdminService;
            _sqliteCalendarSeasonAffiliateAdminService = sqliteCalendarSeasonAffiliateAdminService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteAffiliateAdmin>> RecreateAndLoadSqliteAffiliateAdminsAsync(int calendarSeasonId)
        {
            // Awaiting the drop first means the loader writes into an empty table; if loading then
            // fails, the earlier admin rows are not restored.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateAdmin>().ConfigureAwait(false);
            return await _sqliteAffiliateAdminService.LoadSqliteAffiliateAdminsFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
        }
        /// <summary>
        /// Loads admins through the unscoped LoadSqliteAffiliateAdminsFromSqlServerAsync, after emptying the table.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateAdmin>> RecreateAndLoadSqliteAffiliateAdminsAsync()
        {
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateAdmin>().ConfigureAwait(false);
            return await _sqliteAffiliateAdminService.LoadSqliteAffiliateAdminsFromSqlServerAsync().ConfigureAwait(false);
        }
        public async Task<IEnumerable<SqliteAffiliateAdmin>> RecreateAndLoadSqliteAffiliateAdminsAsync(int calendarSeasonId, string userEmail)
        {
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateAdmin>().ConfigureAwait(false);
            return await _sqliteAffiliateAdminService.LoadSqliteAffiliateAdminsFromSqlServerAsync(calendarSeasonId, userEmail).ConfigureAwait(false);
        }
        /// <summary>
        /// A string argument picks this overload over the int one, so the loader receives the email
        /// alone, with no season id.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateAdmin>> RecreateAndLoadSqliteAffiliateAdminsAsync(string userEmail)
        {
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateAdmin>().ConfigureAwait(false);
            return await _sqliteAffiliateAdminService.LoadSqliteAffiliateAdminsFromSqlServerAsync(userEmail).ConfigureAwait(false);
        }
        public async Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> RecreateAndLoadSqliteCalendarSeasonAffiliateAdminsAsync()
        {
            // Drops the calendar season affiliate admin table type, so the affiliate admin table
            // itself is untouched here.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteCalendarSeasonAffiliateAdmin>().ConfigureAwait(false);
            return await _sqliteCalendarSeasonAffiliateAdminService.LoadSqliteCalendarSeasonAffiliateAdminsFromSqlServerAsync().ConfigureAwait(false);
        }
    }
}
