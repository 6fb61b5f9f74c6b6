using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Rebuilds the local affiliate members of one season from the server.
/// </summary>
public class SyncSqliteFromSql_AffiliateMemberService : ISyncSqliteFromSql_AffiliateMemberService
{
    private readonly ISqliteAffiliateMemberService _sqliteAffiliateMemberService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_AffiliateMemberService(ISqliteAffiliateMemberService sqliteAffiliateMemberService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteAffiliateMemberService = sqliteAffiliateMemberService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    /// <summary>
    /// The table is always dropped before loading, so rows for any other season or user are lost.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateMember>> RecreateAndLoadSqliteAffiliateMembersAsync(int calendarSeasonId, string userEmail)
    {
        // The drop comes first, so if the load brings nothing back the table stays empty.
        await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateMember>().ConfigureAwait(false);
        return await _sqliteAffiliateMemberService.LoadSqliteAffiliateMembersFromSqlServerAsync(calendarSeasonId, userEmail).ConfigureAwait(false);
    }

    /// <summary>
    /// Same rebuild with no user filter on the load.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateMember>> RecreateAndLoadSqliteAffiliateMembersAsync(int calendarSeasonId)
    {
        await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateMember>().ConfigureAwait(false);
        return await _sqliteAffiliateMemberService.LoadSqliteAffiliateMembersFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
    }
}
