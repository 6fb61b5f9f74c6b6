/*
 * Declares one bool-returning async operation that takes a list of Sqlite federation fixtures.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_FederationFixtureService
{
    Task<bool> SyncUpFederationFixturesBulkAsync(IList<SqliteFederationFixture> fixtures);
}
