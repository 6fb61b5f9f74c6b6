using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Rebuilds the local calendar seasons from the server.
/// </summary>
public class SyncSqliteFromSql_CalendarSeasonService : ISyncSqliteFromSql_CalendarSeasonService
{
    private readonly ISqliteCalendarSeasonService _sqliteService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_CalendarSeasonService(ISqliteCalendarSeasonService sqliteService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteService = sqliteService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    public async Task<IEnumerable<SqliteCalendarSeason>> RecreateAndLoadSqliteCalendarSeasonsAsync()
    {
        // The table is rebuilt from the current model first; if the load then throws, it stays
        // empty until the next refresh.
        await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteCalendarSeason>().ConfigureAwait(false);
        return await _sqliteService.LoadSqliteCalendarSeasonsFromSqlServerAsync().ConfigureAwait(false);
    }
}
