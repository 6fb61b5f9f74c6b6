/*
 * Declares async access to affiliate members in two shapes: the load methods return
 * SqliteAffiliateMember, and the get methods return SqliteCurrentSeasonMember.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteAffiliateMemberService
    {
        /// <summary>
        /// Both load overloads are scoped by season; this one also narrows by user email.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateMember>> LoadSqliteAffiliateMembersFromSqlServerAsync(int calendarSeasonId, string userEmail);

        Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteAffiliateMembersFromSqlServerAsync(int calendarSeasonId, string userEmail);

        /// <summary>
        /// This overload filters by season and user email; the other filters by affiliate, gender
        /// and season.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteAffiliateMembersFromSqliteAsync(int calendarSeasonId, string userEmail);

        /// <summary>
        /// Retrieves affiliate members from the SQLite database.
        /// </summary>
        /// <param name="associationFederationAffiliateId">The affiliate id.</param>
        /// <param name="genderId">The gender id.</param>
        /// <returns>Affiliate members</returns>
        Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteAffiliateMembersFromSqliteAsync(int associationFederationAffiliateId, int genderId, int calendarSeasonId);

        /// <summary>
        /// This overload has no email parameter, so the load is scoped by season alone.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateMember>> LoadSqliteAffiliateMembersFromSqlServerAsync(int calendarSeasonId);
    }
}
