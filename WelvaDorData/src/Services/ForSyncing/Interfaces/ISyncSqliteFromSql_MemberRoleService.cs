/*
 * Declares one parameterless async loader that returns Sqlite member role rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_MemberRoleService
{
    Task<IEnumerable<SqliteMemberRole>> RecreateAndLoadSqliteMemberRolesAsync();
}
