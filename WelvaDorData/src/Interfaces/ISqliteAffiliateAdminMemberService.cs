using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Reads affiliate admin members from the server for offline use and returns the locally stored
    /// copy.
    /// </summary>
    public interface ISqliteAffiliateAdminMemberService
    {
        /// <summary>
        /// Loads all relevant data for Sqlite AffiliateAdminMember from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateAdminMember>> LoadSqliteAffiliateAdminMembersFromSqlServerAsync();
        /// <summary>
        /// Loads all Sqlite AffiliateAdminMembers from SqlServer filtered by given calendar season Id and user email.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateAdminMember>> LoadSqliteAffiliateAdminMembersFromSqlServerAsync(int calendarSeasonId, string userEmail);
        /// <summary>
        /// Get all Sqlite AffiliateAdminMembers
        /// </summary>
        Task<IEnumerable<SqliteAffiliateAdminMember>> GetSqliteAffiliateAdminMembersAsync();
    }
}
