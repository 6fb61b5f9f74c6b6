using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Rebuilds the local league standings of one season from the server.
/// </summary>
public class SyncSqliteFromSql_LeagueStandingsService : ISyncSqliteFromSql_LeagueStandingsService
{
    private readonly ISqliteLeagueStandingsService _sqliteService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_LeagueStandingsService(ISqliteLeagueStandingsService sqliteService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteService = sqliteService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    public async Task<IEnumerable<SqliteLeagueStandings>> RecreateAndLoadSqliteLeagueStandingsAsync(int calendarSeasonId)
    {
        // The table is rebuilt from the current model first; if the load then throws, it stays
        // empty until the next refresh.
        await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteLeagueStandings>().ConfigureAwait(false);
        return await _sqliteService.LoadSqliteLeagueStandingsFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
    }
}
