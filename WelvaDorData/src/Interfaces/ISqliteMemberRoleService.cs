using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps member roles locally; the role id is a string key matching the ids in
    /// ApplicationConstants.MemberRole.
    /// </summary>
    public interface ISqliteMemberRoleService
    {
        /// <summary>
        /// Loads all Sqlite member roles from SqlServer and syncs to SQLLite.
        /// Wipes existing member roles from SQLlite
        /// </summary>
        Task<IEnumerable<SqliteMemberRole>> LoadSqliteMemberRolesFromSqlServerAsync();
        /// <summary>
        /// Gets all Sqlite MemberRoles from SQLlite using memberId.
        /// </summary>
        Task<IEnumerable<SqliteMemberRole>> GetSqliteMemberRolesAsync(int memberId, string roleId);
        /// <summary>
        /// Gets all Sqlite MemberRoles from SQLlite.
        /// </summary>
        Task<IEnumerable<SqliteMemberRole>> GetSqliteMemberRolesAsync();
        /// <summary>
        /// Gets all Sqlite MemberRoles in SQLlite that require sync.
        /// </summary>
        Task<IEnumerable<SqliteMemberRole>> GetMemberRolesSyncRequiredAsync();
        /// <summary>
        /// Adds sqlite MemberRole if MemberRole not exists and SyncRequired = true.
        /// </summary>
        Task<bool> AddMemberRoleAsync(int memberId, string roleName);
        /// <summary>
        /// Gets a list of role names for a member by their email address.
        /// Returns empty list if user not found or has no roles.
        /// </summary>
        /// <param name="email">The member's email address</param>
        /// <returns>List of role names (TechTable, TeamManagerCoach, Umpire)</returns>
        Task<IEnumerable<string>> GetRolesByEmailAsync(string email);

        /// <summary>
        /// Adds a member role to the database. If the combination already exists,
        /// updates the role name. This handles the case where role IDs are the same
        /// but role names differ (e.g., database shows wrong role names).
        /// This ensures the database contains all the roles that were in SQL Server.
        /// </summary>
        /// <param name="memberRole">The member role to upsert</param>
        Task UpsertMemberRoleAsync(SqliteMemberRole memberRole);

        /// <summary>
        /// Updates an existing member role in the database.
        /// </summary>
        /// <param name="memberRole">The member role to update</param>
        Task UpdateMemberRoleAsync(SqliteMemberRole memberRole);

        /// <summary>
        /// Deletes a member role from the database.
        /// </summary>
        /// <param name="memberId">The member ID</param>
        /// <param name="roleId">The role ID</param>
        Task DeleteMemberRoleAsync(int memberId, string roleId);
    }
}
