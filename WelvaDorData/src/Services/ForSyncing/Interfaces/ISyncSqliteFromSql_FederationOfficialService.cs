/*
 * Declares two parameterless async members that both return SqliteFederationOfficial sequences;
 * the second is named as a merge rather than a recreate.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FederationOfficialService
{
    Task<IEnumerable<SqliteFederationOfficial>> RecreateAndLoadSqliteFederationOfficialsAsync();
    Task<IEnumerable<SqliteFederationOfficial>> MergeAndLoadSqliteTechTableAdminOfficialsAsync();
}
