using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Refreshes the local current-season member tables. The loads replace the rows only when the
/// server returns members, so the tables are created if missing but not dropped first: an empty
/// answer keeps the local members.
/// </summary>
public class SyncSqliteFromSql_CurrentSeasonMemberService : ISyncSqliteFromSql_CurrentSeasonMemberService
{
    private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_CurrentSeasonMemberService(ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    public async Task<IEnumerable<SqliteCurrentSeasonMember>> RecreateAndLoadSqliteCurrentSeasonMembersAsync()
    {
        // Creating first makes sure the table exists on a first run before the load writes to it.
        await _sqliteDropAndRecreateTableService.CreateTableAsync<SqliteCurrentSeasonMember>().ConfigureAwait(false);
        return await _sqliteCurrentSeasonMemberService.LoadSqliteCurrentSeasonMembersFromSqlServerAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Despite the name, the ids are association federation affiliate ids, passed with the season.
    /// </summary>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>> RecreateAndLoadSqliteCurrentSeasonMemberByAffiliateAdminsAsync(
        IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId)
    {
        // This is the same table as the unfiltered load, so a filtered refresh replaces rows in a
        // table shared with it.
        await _sqliteDropAndRecreateTableService.CreateTableAsync<SqliteCurrentSeasonMember>().ConfigureAwait(false);
        return await _sqliteCurrentSeasonMemberService
            .LoadSqliteCurrentSeasonMemberAffiliateAdminsFromSqlServerAsync(associationFederationAffiliateIds, calendarSeasonId).ConfigureAwait(false);
    }

    /// <summary>
    /// This load writes a separate table, so SqliteAllCurrentSeasonMember is the one created here.
    /// </summary>
    public async Task<IEnumerable<SqliteAllCurrentSeasonMember>> RecreateAndLoadSqliteAllCurrentSeasonMembersAsync()
    {
        await _sqliteDropAndRecreateTableService.CreateTableAsync<SqliteAllCurrentSeasonMember>().ConfigureAwait(false);
        return await _sqliteCurrentSeasonMemberService.LoadSqliteAllCurrentSeasonMembersFromSqlServerAsync().ConfigureAwait(false);
    }
}
