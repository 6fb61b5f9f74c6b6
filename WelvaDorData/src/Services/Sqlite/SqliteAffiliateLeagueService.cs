/*
 * Keeps a local SQLite copy of affiliate leagues in step with leagues fetched through the SQL
 * Server API service, and serves local reads and edits of that copy. Load methods fetch remote
 * leagues, some keep only active ones, and all hand the leagues with a mapping lambda to the
 * generic sync helper. The active-only loads then fill in coach and manager full names from the
 * current-season member store and write each league back. Local adds and edits set SyncRequired to
 * true, the sync-required query lists rows still carrying that flag, and
 * UpdateAffiliateLeagueSyncRequiredAsync sets it back to false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteAffiliateLeagueService : ISqliteAffiliateLeagueService
{
    private readonly ISqlServerAffiliateLeagueService _sqlServerAffiliateLeagueService;
    private readonly SqliteCrudService<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateLeague> _sqlServerCrudService;
    private readonly SqliteCrudService<SqliteAffiliateLeague> _sqliteCrudService;
    private readonly MapperService _mapperService;
    private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;

    public SqliteAffiliateLeagueService(
        SqliteDbContext dbContext,
        ISqlServerAffiliateLeagueService sqlServerAffiliateLeagueService,
        SqliteCrudService<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateLeague> sqlServerCrudService,
        SqliteCrudService<SqliteAffiliateLeague> sqliteCrudService,
        MapperService mapperService,
        ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService)
    {
        _sqlServerAffiliateLeagueService = sqlServerAffiliateLeagueService;
        _sqlServerCrudService = sqlServerCrudService;
        _sqliteCrudService = sqliteCrudService;
        _mapperService = mapperService;
        _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
    }

    /// <summary>
    /// Reads the whole local table and filters in memory, keeping only active leagues of the given
    /// affiliate. The Where is deferred, so the filter runs when the caller enumerates the result.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateLeague>> GetSqliteAffiliateLeaguesFromSqliteAsync(int associationFedeartionAffiliateLeagueId)
    {
        var sqliteAffiliateLeagues = await _sqliteCrudService.GetAllAsync().ConfigureAwait(false);
        return sqliteAffiliateLeagues.Where(a => a.AssociationFederationAffiliateId == associationFedeartionAffiliateLeagueId && a.IsActive);
    }

    public async Task<IEnumerable<SqliteAffiliateLeague>> GetAllSqliteAffiliateLeaguesAsync()
    {
        return await _sqliteCrudService.GetAllAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Returns local leagues of the given affiliates that are still flagged by add or update. An
    /// empty affiliateIds yields no rows, and Contains walks affiliateIds again for every row
    /// during enumeration.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateLeague>> GetSqliteAffiliateLeaguesSyncRequiredFromSqliteAsync(IEnumerable<int> affiliateIds)
    {
        var sqliteAffiliateLeagues = await _sqliteCrudService.GetAllAsync().ConfigureAwait(false);
        return sqliteAffiliateLeagues.Where(a => affiliateIds.Contains(a.AssociationFederationAffiliateId) && a.SyncRequired == true);
    }
    
    // get from the SqlServer api and update the Sqlite db
    public async Task<IEnumerable<SqliteAffiliateLeague>> GetSqliteAffiliateLeaguesAsync(int associationFedeartionAffiliateLeagueId)
    {
        // A failure while fetching or while syncing reaches the caller.
        var sqlServerAffiliateLeagues = await _sqlServerAffiliateLeagueService.GetSqlServerAffiliateLeaguesFromApiAsync(associationFedeartionAffiliateLeagueId).ConfigureAwait(false);

        // Each remote league passes through MapSqlToSqliteAffiliateLeague before the helper
        // handles it, and whatever the helper returns is passed straight back.
        return await _sqlServerCrudService.SyncSqliteFromSqlServerAsync<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateLeague, SqliteAffiliateLeague>(
            sqlServerAffiliateLeagues, s => _mapperService.MapSqlToSqliteAffiliateLeague(s)).ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteAffiliateLeague>> LoadSqliteAffiliateLeaguesFromSqlServerAsync(int calendarSeasonId)
    {
        var sqlServerAffiliateLeagues = await _sqlServerAffiliateLeagueService.GetSqlServerAffiliateLeaguesFromApiAsync(calendarSeasonId).ConfigureAwait(false);

        return await _sqlServerCrudService.SyncSqliteFromSqlServerAsync<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateLeague, SqliteAffiliateLeague>(
            sqlServerAffiliateLeagues, s => _mapperService.MapSqlToSqliteAffiliateLeague(s)).ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteAffiliateLeague>> LoadSqliteAffiliateLeaguesActiveFromSqlServerAsync(int calendarSeasonId)
    {
        var sqlServerAffiliateLeagues = await _sqlServerAffiliateLeagueService.GetSqlServerAffiliateLeaguesFromApiAsync(calendarSeasonId).ConfigureAwait(false);
        // Inactive leagues are dropped before syncing, unlike the overload above, so this call
        // neither passes them to the sync helper nor returns them.
        var activeAffiliateLeagues = sqlServerAffiliateLeagues.Where(l => l.IsActive);

        var synced = await _sqlServerCrudService.SyncSqliteFromSqlServerAsync<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateLeague, SqliteAffiliateLeague>(
            activeAffiliateLeagues, s => _mapperService.MapSqlToSqliteAffiliateLeague(s)).ConfigureAwait(false);
        // Name backfill runs after the sync so it works on the stored rows; if it throws, the
        // error reaches the caller even though the sync already happened.
        await BackfillLeagueFullnamesAsync(synced).ConfigureAwait(false);
        return synced;
    }

    // get from the SqlServer api and update the Sqlite db
    public async Task<IEnumerable<SqliteAffiliateLeague>> LoadSqliteAffiliateLeaguesFromSqlServerAsync(IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId)
    {
        // Same flow as the single-season active load, but the API call is scoped to the given
        // affiliates as well as the season.
        var sqlServerAffiliateLeagues = await _sqlServerAffiliateLeagueService.GetSqlServerAffiliateLeaguesFromApiAsync(associationFederationAffiliateIds, calendarSeasonId).ConfigureAwait(false);
        var activeAffiliateLeagues = sqlServerAffiliateLeagues.Where(l => l.IsActive);

        // As in the single-season overloads, sync or backfill errors reach the caller.
        var synced = await _sqlServerCrudService.SyncSqliteFromSqlServerAsync<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateLeague, SqliteAffiliateLeague>(
            activeAffiliateLeagues, s => _mapperService.MapSqlToSqliteAffiliateLeague(s)).ConfigureAwait(false);
        await BackfillLeagueFullnamesAsync(synced).ConfigureAwait(false);
        return synced;
    }

    /// <summary>
    /// Copies CoachFullname and ManagerFullname from the current-season member list and saves every
    /// league that has a coach or manager id. Example: leagues (coach 5, manager 7) and (coach 7,
    /// no manager) give memberIds [5, 7]; if only member 7 is found, the first league gets just its
    /// manager name, the second its coach name, and both are still saved.
    /// </summary>
    private async Task BackfillLeagueFullnamesAsync(IEnumerable<SqliteAffiliateLeague> leagues)
    {
        if (leagues == null)
        {
            return;
        }

        // Leagues with neither id are skipped, so this method never re-saves them.
        var leagueList = leagues.Where(l => l.CoachMemberId.HasValue || l.ManagerMemberId.HasValue).ToList();
        if (leagueList.Count == 0)
        {
            return;
        }

        // Distinct keeps one entry when a member is both coach and manager or serves several
        // leagues.
        var memberIds = leagueList.SelectMany(l => new[] { l.CoachMemberId, l.ManagerMemberId })
            .Where(id => id.HasValue)
            .Select(id => id.Value)
            .Distinct()
            .ToList();

        var members = await _sqliteCurrentSeasonMemberService.GetSqliteCurrentSeasonMembersAsync().ConfigureAwait(false);
        // ToDictionary throws ArgumentException if the member list holds the same MemberId twice.
        // An id missing from the list leaves that league's stored name as it was.
        var memberMap = members
            .Where(m => memberIds.Contains(m.MemberId))
            .ToDictionary(m => m.MemberId, m => m.FullName);

        foreach (var league in leagueList)
        {
            if (league.CoachMemberId.HasValue && memberMap.TryGetValue(league.CoachMemberId.Value, out var coachName))
            {
                league.CoachFullname = coachName;
            }

            if (league.ManagerMemberId.HasValue && memberMap.TryGetValue(league.ManagerMemberId.Value, out var managerName))
            {
                league.ManagerFullname = managerName;
            }

            // Saved even when no name was found, one UpdateAsync call per league; SyncRequired is
            // not touched here.
            await _sqliteCrudService.UpdateAsync(league).ConfigureAwait(false);
        }
    }

    // add records to the Sqlite database
    public async Task AddSqliteAffiliateLeagueAsync(SqliteAffiliateLeague sqliteAffiliateLeague)
    {
        // Marks the new row so the sync-required query picks it up; the caller's object is changed
        // in place.
        sqliteAffiliateLeague.SyncRequired = true;
        await _sqliteCrudService.AddAsync(sqliteAffiliateLeague).ConfigureAwait(false);
    }

    public Task<SqliteAffiliateLeague> GetSqliteAffiliateLeagueByIdAsync(int affiliateLeagueId)
    {
        return _sqliteCrudService.GetByIdAsync(affiliateLeagueId);
    }

    public Task UpdateSqliteAffiliateLeagueAsync(SqliteAffiliateLeague sqliteAffiliateLeague)
    {
        // Edits set the same flag as additions, changing the passed object before it is saved.
        sqliteAffiliateLeague.SyncRequired = true;
        return _sqliteCrudService.UpdateAsync(sqliteAffiliateLeague);
    }

    public async Task DeleteSqliteAffiliateLeagueAsync(int affiliateLeagueId)
    {
        // An unknown id is a no-op, not an error.
        var sqliteAffiliateLeague = await _sqliteCrudService.GetByIdAsync(affiliateLeagueId).ConfigureAwait(false);
        if (sqliteAffiliateLeague != null)
        {
            await _sqliteCrudService.DeleteAsync(sqliteAffiliateLeague).ConfigureAwait(false);
        }
    }
    
    /// <summary>
    /// Reverses the flag set by add and update, changing the passed object in place and saving it.
    /// </summary>
    public async Task UpdateAffiliateLeagueSyncRequiredAsync(SqliteAffiliateLeague affiliateLeague)
    {
        affiliateLeague.SyncRequired = false;
        var existingRecord = await _sqliteCrudService.GetByIdAsync(affiliateLeague.AffiliateLeagueV1Id).ConfigureAwait(false);
        await _sqliteCrudService.UpdateAsync(affiliateLeague).ConfigureAwait(false);
    }

    /// <summary>
    /// Starts the lookup at once and returns the running task in a one-element span; the caller
    /// must await that task to get the league.
    /// </summary>
    public System.ReadOnlySpan<Task> GetDetailsByIdAsync(int affiliateLeagueId_Home)
    {
        return new Task[] { _sqliteCrudService.GetByIdAsync(affiliateLeagueId_Home) };
    }
}
