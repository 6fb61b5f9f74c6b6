/*
 * Keeps the local SQLite table of affiliate admins in step with the server and edits it locally.
 * Four Load overloads fetch admins from the server-side service (by fixed email, season, season
 * plus email, or email), map each one with MapperService and pass them to the CRUD service's sync,
 * letting errors propagate. GetSqliteAffiliateAdminsAsync does the same with the unfiltered query
 * but turns a sync error into an empty list. The other members work only on local rows: add, hard
 * delete, soft delete, clearing the sync marker, and listing, optionally by email.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteAffiliateAdminService : ISqliteAffiliateAdminService
{
    private SqliteCrudService<SqliteAffiliateAdmin> _crud;
    private MapperService _mapper;
    private readonly ISqlServerAffiliateAdminService _sqlServerAffiliateAdminService;
    
    public SqliteAffiliateAdminService(
        ISqlServerAffiliateAdminService sqlServerAffiliateAdminService,
        SqliteCrudService<SqliteAffiliateAdmin> crudService,
        MapperService mapperService)
    {
        _crud = crudService;
        _mapper = mapperService;
        _sqlServerAffiliateAdminService = sqlServerAffiliateAdminService;
    }

    public async Task<IEnumerable<SqliteAffiliateAdmin>> LoadSqliteAffiliateAdminsFromSqlServerAsync()
    {
        // Passes a fixed email argument rather than one from the caller, so this overload always
        // issues the same server query.
        var sqlServerAffiliateAdmins = await _sqlServerAffiliateAdminService
            .GetSqlServerAffiliateAdminsFromApiAsync("affiliate.admin@mail.example")
            .ConfigureAwait(false);
        return await _crud.SyncSqliteFromSqlServerAsync<SqlServerAffiliateAdmin, SqliteAffiliateAdmin>(
            sqlServerAffiliateAdmins,
            s => _mapper.MapSqlToSqliteAffiliateAdmin(s)).ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteAffiliateAdmin>> LoadSqliteAffiliateAdminsFromSqlServerAsync(int calendarSeasonId)
    {
        var sqlServerAffiliateAdmins = await _sqlServerAffiliateAdminService
            .GetSqlServerAffiliateAdminsFromApiAsync(calendarSeasonId)
            .ConfigureAwait(false);
        return await _crud.SyncSqliteFromSqlServerAsync<SqlServerAffiliateAdmin, SqliteAffiliateAdmin>(
            sqlServerAffiliateAdmins,
            s => _mapper.MapSqlToSqliteAffiliateAdmin(s)).ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteAffiliateAdmin>> LoadSqliteAffiliateAdminsFromSqlServerAsync(int calendarSeasonId, string userEmail)
    {
        var sqlServerAffiliateAdmins = await _sqlServerAffiliateAdminService
            .GetSqlServerAffiliateAdminsFromApiAsync(calendarSeasonId, userEmail)
            .ConfigureAwait(false);
        return await _crud.SyncSqliteFromSqlServerAsync<SqlServerAffiliateAdmin, SqliteAffiliateAdmin>(
            sqlServerAffiliateAdmins,
            s => _mapper.MapSqlToSqliteAffiliateAdmin(s)).ConfigureAwait(false);
    }

    /// <summary>
    /// A sync failure reaches the caller, as errors from the API fetch above do, rather than
    /// passing for an empty list.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateAdmin>> LoadSqliteAffiliateAdminsFromSqlServerAsync(string userEmail)
    {
        var sqlServerAffiliateAdmins = await _sqlServerAffiliateAdminService
            .GetSqlServerAffiliateAdminsFromApiAsync(userEmail)
            .ConfigureAwait(false);
        return await _crud.SyncSqliteFromSqlServerAsync<SqlServerAffiliateAdmin, SqliteAffiliateAdmin>(
            sqlServerAffiliateAdmins,
            s => _mapper.MapSqlToSqliteAffiliateAdmin(s)).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns all local rows unfiltered. The overload taking userEmail narrows them by
    /// MemberEmail.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateAdmin>> GetSqliteAdminAffiliatesByUserAsync()
    {
        return await _crud.GetAllAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// An empty list here can mean either no admins or a failed sync.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateAdmin>> GetSqliteAffiliateAdminsAsync()
    {
        // The fetch sits outside the try, so a failing server call still throws here. Only errors
        // from the sync step are swallowed.
        var sqlServerAffiliateAdmins = await _sqlServerAffiliateAdminService
            .GetSqlServerAffiliateAdminsFromApiAsync()
            .ConfigureAwait(false);
        
        try
        {
            return await _crud.SyncSqliteFromSqlServerAsync<SqlServerAffiliateAdmin, SqliteAffiliateAdmin>(
                sqlServerAffiliateAdmins,
                s => _mapper.MapSqlToSqliteAffiliateAdmin(s)).ConfigureAwait(false);
        }
        catch (Exception)
        {

        }

        return new List<SqliteAffiliateAdmin>();
    }

    public async Task AddAsync(SqliteAffiliateAdmin admin)
    {
        await _crud.AddAsync(admin).ConfigureAwait(false);
    }

    /// <summary>
    /// An unknown id does nothing. A found row is removed outright, whereas FlagDeleteAsync keeps
    /// the row and sets IsDelete.
    /// </summary>
    public async Task DeleteAsync(int affiliateAdminId)
    {
        var item = await _crud.GetByIdAsync(affiliateAdminId).ConfigureAwait(false);
        if (item != null)
            await _crud.DeleteAsync(item).ConfigureAwait(false);
    }

    public async Task FlagDeleteAsync(int affiliateAdminId)
    {
        var item = await _crud.GetByIdAsync(affiliateAdminId).ConfigureAwait(false);
        if (item != null)
        {
            // This is a soft delete: the row stays in SQLite with IsDelete true and is written
            // back through UpdateAsync.
            item.IsDelete = true;
            await _crud.UpdateAsync(item).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Only the argument's AffiliateAdminId is used. The stored row is reloaded and only its
    /// SyncRequired is set to null, so other edits on the passed object are not saved. A missing
    /// row is a no-op.
    /// </summary>
    public async Task ResetAffiliateAdminSyncUpAsync(SqliteAffiliateAdmin affiliateAdmin)
    {
        var item = await _crud.GetByIdAsync(affiliateAdmin.AffiliateAdminId).ConfigureAwait(false);
        if (item != null)
        {
            item.SyncRequired = null;
            await _crud.UpdateAsync(item).ConfigureAwait(false);
        }
    }

     /// <summary>
     /// Loads every row, then compares MemberEmail ignoring case, so "ABC" matches "abc". A null
     /// MemberEmail matches only a null userEmail. The Where is deferred, but it runs over the list
     /// that is already loaded.
     /// </summary>
     public async Task<IEnumerable<SqliteAffiliateAdmin>> GetSqliteAdminAffiliatesByUserAsync(string userEmail)
     {
         var result = await _crud.GetAllAsync().ConfigureAwait(false);
         return result.Where(a => string.Equals(a.MemberEmail, userEmail, StringComparison.OrdinalIgnoreCase));
     }
}
