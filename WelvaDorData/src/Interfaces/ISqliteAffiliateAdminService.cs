using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps the local list of affiliate admins; the overloads differ only in how the server load
    /// is filtered, by user email, season or both.
    /// </summary>
    public interface ISqliteAffiliateAdminService
    {
        /// <summary>
        /// Loads all Sqlite AffiliateAdmins from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateAdmin>> LoadSqliteAffiliateAdminsFromSqlServerAsync();
        /// <summary>
        /// Loads all Sqlite AffiliateAdmins from SqlServer filtered by given user email.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateAdmin>> LoadSqliteAffiliateAdminsFromSqlServerAsync(string userEmail);
        /// <summary>
        /// Get all Sqlite AffiliateAdmins.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateAdmin>> GetSqliteAffiliateAdminsAsync();
        /// <summary>
        /// Get all Sqlite Admin Affiliates by current user.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateAdmin>> GetSqliteAdminAffiliatesByUserAsync(string userEmail);
        /// <summary>
        /// Get all Sqlite Admin Affiliates by current user, using sqlite AuthService.CurrentUserEmail.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateAdmin>> GetSqliteAdminAffiliatesByUserAsync();
        /// <summary>
        /// Local changes made here are later pushed to the server by the sync service.
        /// </summary>
        Task AddAsync(SqliteAffiliateAdmin admin);
        Task DeleteAsync(int affiliateAdminId);
        /// <summary>
        /// Marks the admin as deleted locally until the server confirms the delete.
        /// </summary>
        Task FlagDeleteAsync(int affiliateAdminId);
        Task<IEnumerable<SqliteAffiliateAdmin>> LoadSqliteAffiliateAdminsFromSqlServerAsync(int calendarSeasonId, string userEmail);
        Task<IEnumerable<SqliteAffiliateAdmin>> LoadSqliteAffiliateAdminsFromSqlServerAsync(int calendarSeasonId);
        /// <summary>
        /// Clears the sync state of one admin after it has been sent to the server.
        /// </summary>
        Task ResetAffiliateAdminSyncUpAsync(SqliteAffiliateAdmin affiliateAdmin);
    }
}
