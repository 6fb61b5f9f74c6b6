using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Contract for calendar season affiliate admins, in the local store and loaded from SQL
    /// Server.
    /// </summary>
    public interface ISqliteCalendarSeasonAffiliateAdminService
    {
        /// <summary>
        /// Retrieves all affiliate admins from the API asynchronously.
        /// </summary>
        Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> LoadSqliteCalendarSeasonAffiliateAdminsFromSqlServerAsync();

        /// <summary>
        /// Retrieves all calendar season affiliate admins from SQL Server.
        /// </summary>
        /// <param name="calendarSeasonId">The calendarseasonid.</param>
        /// <param name="userRole">The user role.</param>
        /// <returns>Affiliate admins</returns>
        Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> LoadSqliteCalendarSeasonAffiliateAdminsFromSqlServerAsync(int calendarSeasonId, string? userRole = null);

        /// <summary>
        /// Retrieves all affiliate admins from the SQLite database.
        /// </summary>
        /// <param name="calendarSeasonId">The calendar season ID.</param>
        /// <returns>Enumerable of SqliteCalendarSeasonAffiliateAdmin.</returns>
        Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> GetSqliteCalendarSeasonAffiliateAdminsAsync(int calendarSeasonId);

        /// <summary>
        /// Retrieves all affiliate admins by affiliate ID from the SQLite database.
        /// </summary>
        /// <param name="calendarSeasonId">The calendar season ID.</param>
        /// <param name="associationFederationAffiliateId">The affiliate ID.</param>
        /// <returns>Enumerable of SqliteCalendarSeasonAffiliateAdmin.</returns>
        Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> GetSqliteCalendarSeasonAffiliateAdminsAsync(int calendarSeasonId, int associationFederationAffiliateId);

        /// <summary>
        /// Retrieves all affiliate admins that are managed by a specific member ID from the SQLite database.
        /// </summary>
        /// <param name="calendarSeasonId">The calendar season ID.</param>
        /// <param name="memberId">The member ID of the affiliate administrator.</param>
        /// <returns>Enumerable of SqliteCalendarSeasonAffiliateAdmin.</returns>
        Task<IEnumerable<SqliteCalendarSeasonAffiliateAdmin>> GetSqliteCalendarSeasonAffiliateAdminsByAffiliateAdminAsync(int calendarSeasonId, int memberId);
    }
}
