using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Rebuilds the local federation venues from the server.
/// </summary>
public class SyncSqliteFromSql_FederationVenueService : ISyncSqliteFromSql_FederationVenueService
{
    private readonly ISqliteFederationVenueService _sqliteService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_FederationVenueService(ISqliteFederationVenueService sqliteService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteService = sqliteService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    public async Task<IEnumerable<SqliteFederationVenue>> RecreateAndLoadSqliteFederationVenuesAsync()
    {
        // The table is rebuilt from the current model first; if the load then throws, it stays
        // empty until the next refresh.
        await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFederationVenue>().ConfigureAwait(false);
        return await _sqliteService.LoadSqliteFederationVenuesFromSqlServerAsync().ConfigureAwait(false);
    }
}
