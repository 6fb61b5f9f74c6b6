/*
 * Refreshes the local SQLite role-menu-group link table from SQL Server. It fetches links through
 * the SQL Server service's API call, maps each one with MapperService, and passes them to the CRUD
 * helper's SyncSqliteFromSqlServerAsync. This differs from the member-role load, which uses the
 * recreate-and-sync method.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite;

/// <summary>
/// Service for SqliteRoleMenuGroupLink database operations
/// Implementation of ISqliteRoleMenuGroupLinkService
/// </summary>
public class SqliteRoleMenuGroupLinkService : ISqliteRoleMenuGroupLinkService
{
    private readonly SqliteDbContext _dbContext;
    private readonly ISqlServerRoleMenuGroupLinkService _sqlServerRoleMenuGroupLinkService;
    private readonly SqliteCrudService<SqliteRoleMenuGroupLink> _crudService;
    private readonly MapperService _mapperService;

    public SqliteRoleMenuGroupLinkService(SqliteDbContext dbContext, ISqlServerRoleMenuGroupLinkService sqlServerRoleMenuGroupLinkService, SqliteCrudService<SqliteRoleMenuGroupLink> crudService, MapperService mapperService)
    {
        _dbContext = dbContext;
        _sqlServerRoleMenuGroupLinkService = sqlServerRoleMenuGroupLinkService;
        _crudService = crudService;
        _mapperService = mapperService;
    }

    /// <summary>
    /// Load role menu group links from SQL Server and sync to SQLite
    /// </summary>
    public async Task<IEnumerable<SqliteRoleMenuGroupLink>> LoadSqliteRoleMenuGroupLinksFromSqlServerAsync()
    {
        // The role argument is fixed, so only the links returned for that value are fetched.
        // Nothing is caught, so API or sync failures reach the caller.
        var webRoleMenuGroupLinks = await _sqlServerRoleMenuGroupLinkService.GetSqlServerRoleMenuGroupLinksFromApiAsync("FederationAdmin").ConfigureAwait(false);

        // Sync the data into SQLite
        var sqliteRoleMenuGroupLinks = await _crudService.SyncSqliteFromSqlServerAsync<SqlServerRoleMenuGroupLinksView, SqliteRoleMenuGroupLink>(
            webRoleMenuGroupLinks,
            s => _mapperService.MapSqlToSqliteRoleMenuGroupLink(s)
            ).ConfigureAwait(false);

        // The helper's result is returned as-is, without being materialised or filtered.
        return sqliteRoleMenuGroupLinks;
    }

}
