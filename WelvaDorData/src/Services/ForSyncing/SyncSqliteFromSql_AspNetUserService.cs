using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Rebuilds the local sign-in users from the server.
/// </summary>
public class SyncSqliteFromSql_AspNetUserService : ISyncSqliteFromSql_AspNetUserService
{
    private readonly ISqliteAspNetUserService _sqliteService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_AspNetUserService(ISqliteAspNetUserService sqliteService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteService = sqliteService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    public async Task<IEnumerable<SqliteAspNetUser>> RecreateAndLoadSqliteAspNetUsersAsync()
    {
        // The table is rebuilt from the current model first; if the load then throws, it stays
        // empty until the next refresh.
        await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAspNetUser>().ConfigureAwait(false);
        return await _sqliteService.LoadSqliteAspNetUsersFromSqlServerAsync().ConfigureAwait(false);
    }
}
