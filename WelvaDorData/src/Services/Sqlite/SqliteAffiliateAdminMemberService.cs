/*
 * Copies affiliate admin-member data from the server into SQLite and reads it back. Each load asks
 * the server-side service for views, maps each view to a SQLite entity with MapperService, and
 * passes both to the generic CRUD service's sync. What that sync returns is returned as is. The
 * two load overloads differ only in the server query: one is narrowed by season and user email,
 * the other is unfiltered. Exceptions from the fetch or the sync are not caught and reach the
 * caller.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteAffiliateAdminMemberService : ISqliteAffiliateAdminMemberService
{
    private SqliteCrudService<SqliteAffiliateAdminMember> _crud;
    private MapperService _mapper;
    private readonly ISqlServerAffiliateAdminMemberService _sqlServerAffiliateAdminMemberService;
    
    public SqliteAffiliateAdminMemberService(
        SqliteDbContext dbContext,
        ISqlServerAffiliateAdminMemberService sqlServerAffiliateAdminMemberService,
        SqliteCrudService<SqliteAffiliateAdminMember> crudService,
        MapperService mapperService)
    {
        _crud = crudService;
        _mapper = mapperService;
        _sqlServerAffiliateAdminMemberService = sqlServerAffiliateAdminMemberService;
    }

    public async Task<IEnumerable<SqliteAffiliateAdminMember>> LoadSqliteAffiliateAdminMembersFromSqlServerAsync(int calendarSeasonId, string userEmail)
    {
        var sqlServerViews = await _sqlServerAffiliateAdminMemberService
            .GetSqlServerAffiliateAdminMembersFromApiAsync(calendarSeasonId, userEmail)
            .ConfigureAwait(false);
        // The sync receives the fetched views together with a per-item mapping lambda, and its
        // result, not the fetched views, is what the caller gets back.
        return await _crud.SyncSqliteFromSqlServerAsync<SqlServerAffiliateAdminMemberView, SqliteAffiliateAdminMember>(
            sqlServerViews,
            s => _mapper.MapSqlToSqliteAffiliateAdminMember(s)).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads the admin members of every season and admin from the server into SQLite.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateAdminMember>> LoadSqliteAffiliateAdminMembersFromSqlServerAsync()
    {
        var sqlServerViews = await _sqlServerAffiliateAdminMemberService
            .GetSqlServerAffiliateAdminMembersFromApiAsync()
            .ConfigureAwait(false);
        return await _crud.SyncSqliteFromSqlServerAsync<SqlServerAffiliateAdminMemberView, SqliteAffiliateAdminMember>(
            sqlServerViews,
            s => _mapper.MapSqlToSqliteAffiliateAdminMember(s)).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads whatever the SQLite store holds, with no server call.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateAdminMember>> GetSqliteAffiliateAdminMembersAsync() => await _crud.GetAllAsync().ConfigureAwait(false);
}
