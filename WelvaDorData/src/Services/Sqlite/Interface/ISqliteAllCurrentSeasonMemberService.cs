using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Contract for the local table of all current-season members.
    /// </summary>
    public interface ISqliteAllCurrentSeasonMemberService
    {
        /// <summary>
        /// Gets all members from the database sorted by member first name.
        /// </summary>
        /// <returns>A collection of members</returns>
        Task<IEnumerable<SqliteAllCurrentSeasonMember>> GetAllMembersAsync();

        /// <summary>
        /// Gets all members filtered by gender ID from the database sorted by member first name.
        /// </summary>
        /// <param name="genderId">The gender ID to filter by (1=Male, 2=Female)</param>
        /// <returns>A collection of members with the specified gender</returns>
        Task<IEnumerable<SqliteAllCurrentSeasonMember>> GetByGenderAsync(int genderId);

        /// <summary>
        /// Populates the AllCurrentSeasonMember table from CurrentSeasonMember records.
        /// Only inserts members that don't already exist (by MemberId).
        /// </summary>
        /// <param name="members">Collection of current season members to populate from</param>
        Task PopulateFromCurrentSeasonMembersAsync(IEnumerable<SqliteCurrentSeasonMember> members);

        /// <summary>
        /// Gets a member by their email address, case-insensitive. Excludes null or deleted (IsDeleted=1) records.
        /// </summary>
        /// <param name="email">The email address to search for.</param>
        /// <returns>The SqliteAllCurrentSeasonMember if found; otherwise null.</returns>
        Task<SqliteAllCurrentSeasonMember> GetByEmailAsync(string email);

        /// <summary>
        /// Adds a new member to the local technical table.
        /// </summary>
        /// <param name="member">The member to add.</param>
        Task AddAsync(SqliteAllCurrentSeasonMember member);

        /// <summary>
        /// Updates an existing member in the local technical table.
        /// </summary>
        /// <param name="member">The member to update.</param>
        Task UpdateAsync(SqliteAllCurrentSeasonMember member);

        /// <summary>
        /// Gets the maximum MemberId from the local technical table.
        /// </summary>
        Task<int> GetMaxMemberIdAsync();

        /// <summary>
        /// Gets a member by MemberId from the local technical table.
        /// </summary>
        Task<SqliteAllCurrentSeasonMember?> GetByMemberIdAsync(int memberId);
    }
}
