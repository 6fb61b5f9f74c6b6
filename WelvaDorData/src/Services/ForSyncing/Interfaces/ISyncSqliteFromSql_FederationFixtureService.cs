/*
 * Declares one async loader that returns Sqlite federation fixture rows for a federation id and a
 * calendar season id.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FederationFixtureService
{
    Task<IEnumerable<SqliteFederationFixture>> RecreateAndLoadSqliteFederationFixturesAsync(
        int federationId, int calendarSeasonId);
}
