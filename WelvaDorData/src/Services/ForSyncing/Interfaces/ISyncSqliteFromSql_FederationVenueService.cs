/*
 * Declares one parameterless async loader that returns Sqlite federation venue rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FederationVenueService
{
    Task<IEnumerable<SqliteFederationVenue>> RecreateAndLoadSqliteFederationVenuesAsync();
}
