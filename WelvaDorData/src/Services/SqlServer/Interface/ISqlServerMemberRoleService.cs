using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    /// <summary>
    /// Contract for member roles on the central server.
    /// </summary>
    public interface ISqlServerMemberRoleService
    {
        /// <summary>
        /// Deletes an Umpire member role from the member roles by memberId from the API asynchronously.
        /// </summary>
        Task DeleteUmpireMemberRoleAsync(int value);

        /// <summary>
        /// Deletes an Tech table member role from the member roles by memberId from the API asynchronously.
        /// </summary>
        Task DeleteTechTableMemberRoleAsync(int value);

        /// <summary>
        /// Delete only aspnetuserroles of the member
        /// </summary>
        Task DeleteMemberRoleAsync(int memberId, string roleId);

        /// <summary>
        /// Retrieves member roles from API asynchronously.
        /// </summary>       
        Task<IEnumerable<SqlServerMemberRoleView>> GetSqlServerMemberRolesFromApiAsync();

        /// <summary>
        /// Retrieves member roles from API asynchronously.
        /// </summary>
        Task<IEnumerable<SqlServerMemberRoleView>> GetSqlServerMemberRolesFromApiAsync(string sqlServerUserEmail);
        
        
        /// <summary>
        /// Takes the connection string from the caller instead of going through the API.
        /// </summary>
        Task SyncPendingMemberRolesToAspNetUserRolesAsync(string memberEmail, string connectionString);
        
        /// <summary>
        /// Pushes one local SQLite role to the server.
        /// </summary>
        Task UpsertMemberRoleAsync(SqliteMemberRole sqliteMemberRole);
        
        /// <summary>
        /// Pushes a batch of local SQLite roles to the server.
        /// </summary>
        Task UpsertMemberRolesAsync(IEnumerable<SqliteMemberRole> sqliteMemberRoles);

    }

}
