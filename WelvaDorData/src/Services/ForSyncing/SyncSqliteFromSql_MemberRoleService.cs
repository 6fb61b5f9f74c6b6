using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Rebuilds the local member roles from the server.
/// </summary>
public class SyncSqliteFromSql_MemberRoleService : ISyncSqliteFromSql_MemberRoleService
{
    private readonly ISqliteMemberRoleService _sqliteService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_MemberRoleService(ISqliteMemberRoleService sqliteService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteService = sqliteService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    public async Task<IEnumerable<SqliteMemberRole>> RecreateAndLoadSqliteMemberRolesAsync()
    {
        // The table is rebuilt from the current model first; if the load then throws, it stays
        // empty until the next refresh.
        await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteMemberRole>().ConfigureAwait(false);
        return await _sqliteService.LoadSqliteMemberRolesFromSqlServerAsync().ConfigureAwait(false);
    }
}
