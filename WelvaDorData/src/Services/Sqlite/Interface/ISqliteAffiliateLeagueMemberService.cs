using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Contract for affiliate league members in the local SQLite store, and for loading them from
    /// SQL Server.
    /// </summary>
    public interface ISqliteAffiliateLeagueMemberService
    {
        /// <summary>
        /// Adds a new SQLite affiliate league member to the database.
        /// </summary>
        Task AddAsync(SqliteAffiliateLeagueMember member);

        /// <summary>
        /// Updates an existing SQLite affiliate league member in the database.
        /// </summary>
        Task UpdateAsync(SqliteAffiliateLeagueMember member);

        /// <summary>
        /// Retrieves a SQLite affiliate league member by their unique identifier.
        /// </summary>
        /// <param name="affiliateLeagueMemberV1Id">The unique identifier of the SQLite affiliate league member to retrieve.</param>
        /// <returns>The task result contains the SQLite affiliate league member if found; otherwise, null.</returns>
        Task<SqliteAffiliateLeagueMember> GetByIdAsync(int affiliateLeagueMemberV1Id);

        /// <summary>
        /// Deletes a SQLite affiliate league member from the database by their unique identifier.
        /// </summary>
        /// <param name="affiliateLeagueMemberV1Id">The unique identifier of the SQLite affiliate league member to delete.</param>
        Task DeleteAsync(int affiliateLeagueMemberV1Id);

        /// <summary>
        /// Retrieves all SQLite affiliate members from the SQLite database.
        /// </summary>
        /// <param name="affiliateLeagueV1Id">The affiliate league V1 identifier.</param>
        /// <returns>An enumerable collection of SQLite affiliate members.</returns>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersFromSqliteAsync(int affiliateLeagueV1Id);

        /// <summary>
        /// Retrieves all SQLite affiliate league members.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersAsync(int affiliateLeagueV1Id);

        /// <summary>
        /// Retrieves all affiliate league members from SQL Server.
        /// </summary>
        /// <param name="affiliateLeagueV1Id">The affiliate league V1 identifier.</param>
        /// <returns>An enumerable collection of SQLite affiliate members.</returns>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> LoadSqliteAffiliateLeagueMembersFromSqlServerAsync(int affiliateLeagueV1Id);

        /// <summary>
        /// Retrieves all affiliate league members from SQL Server.
        /// </summary>
        /// <param name="affiliateLeagueV1Ids">The affiliate league V1 identifiers.</param>
        /// <returns>An enumerable collection of SQLite affiliate members.</returns>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> LoadSqliteAffiliateLeagueMembersFromSqlServerAsync(IEnumerable<int> affiliateLeagueV1Ids, int calendarSeasonId);

        /// <summary>
        /// Retrieves all SQLite affiliate league members filtered by gender ID.
        /// </summary>
        /// <param name="affiliateLeagueV1Id">The affiliate league V1 identifier.</param>
        /// <param name="genderId">The gender ID to filter by.</param>
        /// <returns>An enumerable collection of SQLite affiliate league members with the given gender.</returns>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersByGenderAsync(int affiliateLeagueV1Id, int genderId);

        /// <summary>
        /// Retrieves all SQLite affiliate members from the SQLite database.
        /// </summary>
        /// <param name="associationFederationAffiliateId">The affiliate identifier.</param>
        /// <param name="genderId">The gender ID to filter by.</param>
        /// <returns>An enumerable collection of SQLite affiliate members.</returns>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersFromSqliteAsync(int associationFederationAffiliateId, int genderId, int calendarSeasonId);

        /// <summary>
        /// A member can belong to several affiliate leagues, so this returns a collection.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> GetByMemberIdAsync(int memberId);

        /// <summary>
        /// Reads from the local store, scoped to the given affiliate admins within one season.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersByAffiliateAdminAsync(
            IEnumerable<int> affiliateAdminIds,
            int calendarSeasonId);

        /// <summary>
        /// Loads from SQL Server with the same scope as the local read above.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> LoadSqliteAffiliateLeagueMembersByAffiliateAdminFromSqlServerAsync(
            IEnumerable<int> affiliateAdminIds,
            int calendarSeasonId);

        /// <summary>
        /// Loads every affiliate league member of one season from SQL Server.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> LoadSqliteAffiliateLeagueMembersByCalendarSeasonFromSqlServerAsync(int calendarSeasonId);

        /// <summary>
        /// Inserts the member or updates an existing one, and returns a bool for success.
        /// </summary>
        Task<bool> UpsertAffiliateLeagueMemberAsync(SqliteAffiliateLeagueMember affiliateLeagueMember);

        /// <summary>
        /// Takes DTOs from SQL Server and upserts them into the local store.
        /// </summary>
        Task<bool> UpsertAffiliateLeagueMembersByAffiliateAdminFromSqlServerAsync(IEnumerable<AffiliateLeagueMemberDto> affiliateLeagueMemberDtos);

        /// <summary>
        /// Returns every local row, with no filter on league or season.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersAsync();

        /// <summary>
        /// Returns the local rows still flagged for sync to SQL Server.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersByAffiliateAdminSyncRequiredAsync();

        /// <summary>
        /// Sets the manager and coach of one league. A null id is passed through as it is.
        /// </summary>
        Task UpdateManagerCoachAsync(int affiliateLeagueV1Id, int? managerMemberId, int? coachMemberId);
    }
}
