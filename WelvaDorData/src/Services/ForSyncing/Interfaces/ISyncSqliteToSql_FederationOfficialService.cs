/*
 * Declares one bool-returning async operation that takes a list of Sqlite federation officials.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_FederationOfficialService
{
    Task<bool> SyncUpFederationOfficialsBulkAsync(IList<SqliteFederationOfficial> officials);
}
