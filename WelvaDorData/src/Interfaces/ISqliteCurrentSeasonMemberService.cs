using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps current season members locally; server loads can be filtered by season, user email and
    /// role.
    /// </summary>
    public interface ISqliteCurrentSeasonMemberService
    {
        /// <summary>
        /// Loads Sqlite CurrentSeasonMembers from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonMember>> LoadSqliteCurrentSeasonMembersFromSqlServerAsync(int calendarSeasonId, string userEmail, string userRole);
        /// <summary>
        /// Loads all current season members from server.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonMember>> LoadSqliteCurrentSeasonMembersFromSqlServerAsync();
        /// <summary>
        /// Loads Sqlite CurrentSeasonMembers AffiliateAdmins from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonMember>> LoadSqliteCurrentSeasonMemberAffiliateAdminsFromSqlServerAsync(IEnumerable<int> associationFederatrionAffiliateIds, int calendarSeasonId);
        /// <summary>
        /// Gets all Sqlite NewSeasonAffilateAdmin Members.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteCurrentSeasonMembersAsync();
        /// <summary>
        /// Limits members to the affiliates the signed-in admin manages.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteCurrentSeasonMembersAsync(List<int> adminAffiliateIds);
        /// <summary>
        /// Get current season members by association federation affiliate Id.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteCurrentSeasonMembersAsync(int associationFederationAffiliateId);
        /// <summary>
        /// Returns affiliate members rather than current season members, for a single affiliate.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateMember>> GetSqliteAffiliateMemberAsync(int associationFederationAffiliateId);
        /// <summary>
        /// Race counts per season; the second overload narrows them to one affiliate.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonRaceCount>> GetSqliteCurrentSeasonRaceCountAsync(int calendarSeasonId);
        Task<IEnumerable<SqliteCurrentSeasonRaceCount>> GetSqliteCurrentSeasonRaceCountAsync(int calendarSeasonId, int affiliateId);

        /// <summary>
        /// Gets current season members per association federation affiliate Id and active season members across all genders.
        /// </summary>
        Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteCurrentSeasonMembersNotInLeagueAsync(int associationFederationAffiliateId, int genderId);
        /// <summary>
        /// Gets a current season member by ID.
        /// </summary>
        Task<SqliteCurrentSeasonMember?> GetByIdAsync(int memberId);
        /// <summary>
        /// Gets a current season member by email.
        /// </summary>
        Task<SqliteCurrentSeasonMember?> GetByEmailAsync(string email);
        /// <summary>
        /// Adds a new member to the Sqlite database.
        /// </summary>
        Task AddAsync(SqliteCurrentSeasonMember member);
        /// <summary>
        /// Update SqliteCurrentSeasonMember details.
        /// </summary>
        Task UpdateMemberAsync(SqliteCurrentSeasonMember member);

        /// <summary>
        /// Highest member id stored locally, for giving ids to members created while offline.
        /// </summary>
        Task<int> GetMaxMemberIdAsync();

        /// <summary>
        /// Maps a member id from the earlier system to the local member id, or returns null when no
        /// match exists.
        /// </summary>
        Task<int?> GetByFederationMemberV1IdAsync(int federationMemberV1Id);

        /// <summary>
        /// Loads every current season member from the server with no filter by user or role.
        /// </summary>
        Task<IEnumerable<SqliteAllCurrentSeasonMember>> LoadSqliteAllCurrentSeasonMembersFromSqlServerAsync();

    }
}
