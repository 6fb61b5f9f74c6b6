using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Loads affiliate league members from the server. The loads merge server rows into the local
/// table; with forceOverwrite the table is rebuilt empty first, so local rows the server does not
/// return are gone.
/// </summary>
public class SyncSqliteFromSql_AffiliateLeagueMemberService : ISyncSqliteFromSql_AffiliateLeagueMemberService
{
    private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_AffiliateLeagueMemberService(ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    /// <summary>
    /// This must run before every load. With forceOverwrite, the drop discards rows the server will
    /// not send back. Without it, an existing table and its rows are kept.
    /// </summary>
    private async Task PrepareTableAsync(bool forceOverwrite)
    {
        if (forceOverwrite)
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateLeagueMember>().ConfigureAwait(false);
        else
            await _sqliteDropAndRecreateTableService.CreateTableAsync<SqliteAffiliateLeagueMember>().ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteAffiliateLeagueMember>> RecreateAndLoadSqliteAffiliateLeagueMembersAsync(int affiliateLeagueV1Id, bool forceOverwrite = false)
    {
        // Preparing after the load would, with forceOverwrite, wipe the rows just loaded.
        await PrepareTableAsync(forceOverwrite).ConfigureAwait(false);
        return await _sqliteAffiliateLeagueMemberService.LoadSqliteAffiliateLeagueMembersFromSqlServerAsync(affiliateLeagueV1Id).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads the members of several affiliate leagues for one season in a single call, after
    /// preparing the table once for all of them.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateLeagueMember>> RecreateAndLoadSqliteAffiliateLeagueMembersAsync(IEnumerable<int> affiliateLeagueV1Ids, int calendarSeasonId, bool forceOverwrite = false)
    {
        await PrepareTableAsync(forceOverwrite).ConfigureAwait(false);
        return await _sqliteAffiliateLeagueMemberService.LoadSqliteAffiliateLeagueMembersFromSqlServerAsync(affiliateLeagueV1Ids, calendarSeasonId).ConfigureAwait(false);
    }

    /// <summary>
    /// These ids are affiliate admin ids, not affiliate league ids, and they go to a different
    /// load.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateLeagueMember>> RecreateAndLoadSqliteAffiliateLeagueMembersByAffiliateAdminAsync(IEnumerable<int> affiliateAdminIds, int calendarSeasonId, bool forceOverwrite = false)
    {
        await PrepareTableAsync(forceOverwrite).ConfigureAwait(false);
        return await _sqliteAffiliateLeagueMemberService.LoadSqliteAffiliateLeagueMembersByAffiliateAdminFromSqlServerAsync(affiliateAdminIds, calendarSeasonId).ConfigureAwait(false);
    }

    /// <summary>
    /// Loads a whole season. Without forceOverwrite, rows of other seasons already in the table
    /// stay.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateLeagueMember>> RecreateAndLoadSqliteAffiliateLeagueMembersByCalendarSeasonAsync(int calendarSeasonId, bool forceOverwrite = false)
    {
        await PrepareTableAsync(forceOverwrite).ConfigureAwait(false);
        return await _sqliteAffiliateLeagueMemberService.LoadSqliteAffiliateLeagueMembersByCalendarSeasonFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
    }
}
