using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Rebuilds the local leagues from the server.
/// </summary>
public class SyncSqliteFromSql_LeagueService : ISyncSqliteFromSql_LeagueService
{
    private readonly ISqliteLeagueService _sqliteService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_LeagueService(ISqliteLeagueService sqliteService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteService = sqliteService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    public async Task<IEnumerable<SqliteLeague>> RecreateAndLoadSqliteLeaguesAsync()
    {
        // The table is rebuilt from the current model first; if the load then throws, it stays
        // empty until the next refresh.
        await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteLeague>().ConfigureAwait(false);
        return await _sqliteService.LoadSqliteLeaguesFromSqlServerAsync().ConfigureAwait(false);
    }
}
