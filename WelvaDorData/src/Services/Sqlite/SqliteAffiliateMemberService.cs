/*
 * Fills the local SQLite affiliate member table from members fetched through the SQL Server API
 * service, and reads a second local table of current-season members. Both load overloads fetch by
 * calendar season, map each record with MapperService and pass the results to the generic sync
 * helper. The read methods make no API calls, and only the affiliate-and-gender overload filters
 * its rows.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteAffiliateMemberService : ISqliteAffiliateMemberService
{
    private ISqlServerAffiliateMemberService _sqlServerAffiliateMemberService;
    private SqliteCrudService<SqliteAffiliateMember> _sqliteCrudService;
    /// <summary>
    /// A CRUD helper over the current-season member table, not the
    /// ISqliteCurrentSeasonMemberService interface used by the league service.
    /// </summary>
    private SqliteCrudService<SqliteCurrentSeasonMember> _sqliteCurrentSeasonMemberService;
    private MapperService _mapperService;
    public SqliteAffiliateMemberService(
        ISqlServerAffiliateAdminMemberService sqlServerAffiliateAdminMemberService,
        ISqlServerAffiliateMemberService sqlServerAffiliateMemberService,
         SqliteCrudService<SqliteAffiliateMember> crudService,
         SqliteCrudService<SqliteCurrentSeasonMember> crudCurrentSeasonMemberService,
      MapperService mapperService)
    {
        this._sqlServerAffiliateMemberService = sqlServerAffiliateMemberService;
        this._sqliteCrudService = crudService;
        this._sqliteCurrentSeasonMemberService = crudCurrentSeasonMemberService;
        this._mapperService = mapperService;
    }

    public async Task<IEnumerable<SqliteAffiliateMember>> LoadSqliteAffiliateMembersFromSqlServerAsync(int calendarSeasonId, string userEmail)
    {
        var sqlServerAffiliateMembers = await _sqlServerAffiliateMemberService.GetSqlServerAffiliateMembersFromApiAsync(calendarSeasonId).ConfigureAwait(false);
        // Each remote member is converted by MapSqlToSqliteAffiliateMember, and the helper's
        // result is returned as is.
        return await _sqliteCrudService.SyncSqliteFromSqlServerAsync<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateMember, SqliteAffiliateMember>(
                sqlServerAffiliateMembers, 
                s => _mapperService.MapSqlToSqliteAffiliateMember(s)).ConfigureAwait(false);
       
    }

    public async Task<IEnumerable<SqliteAffiliateMember>> LoadSqliteAffiliateMembersFromSqlServerAsync(int calendarSeasonId)
    {
        var sqlServerAffiliateMembers = await _sqlServerAffiliateMemberService.GetSqlServerAffiliateMembersFromApiAsync(calendarSeasonId).ConfigureAwait(false);
        return await _sqliteCrudService.SyncSqliteFromSqlServerAsync<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateMember, SqliteAffiliateMember>(
                sqlServerAffiliateMembers,
                s => _mapperService.MapSqlToSqliteAffiliateMember(s)).ConfigureAwait(false);
                
    }

    /// <summary>
    /// Reads only the local current-season table; no API call happens here, whatever the method
    /// name suggests.
    /// </summary>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteAffiliateMembersFromSqlServerAsync(int calendarSeasonId, string userEmail)
    {
        return await _sqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteAffiliateMembersFromSqliteAsync(int calendarSeasonId, string userEmail)
    {
        // The local store holds only the signed-in user's current-season members.
        return await _sqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteAffiliateMembersFromSqliteAsync(int associationFederationAffiliateId, int genderId, int calendarSeasonId)
    {
        var sqliteRaceMembers = await _sqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);
        // GetValueOrDefault turns a missing affiliate or gender into 0. So passing affiliate 0
        // with gender 2 matches rows with no affiliate or affiliate 0, as long as their gender is
        // 2.
        return sqliteRaceMembers.Where(x => x.AssociationFederationAffiliateId.GetValueOrDefault() == associationFederationAffiliateId
                                         && x.GenderId.GetValueOrDefault() == genderId);
    }
}
