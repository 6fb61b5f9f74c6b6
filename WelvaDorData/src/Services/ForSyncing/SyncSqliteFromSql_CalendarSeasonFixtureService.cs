using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Replaces the local season fixtures with the server's.
/// </summary>
public class SyncSqliteFromSql_CalendarSeasonFixtureService : ISyncSqliteFromSql_CalendarSeasonFixtureService
{
    private readonly SqliteCalendarSeasonFixtureService _sqliteCalendarSeasonFixtureService;

    public SyncSqliteFromSql_CalendarSeasonFixtureService(SqliteCalendarSeasonFixtureService sqliteCalendarSeasonFixtureService)
    {
        _sqliteCalendarSeasonFixtureService = sqliteCalendarSeasonFixtureService;
    }

    public async Task<IEnumerable<SqliteCalendarSeasonFixture>> RecreateAndLoadSqliteCalendarSeasonFixturesAsync()
    {
        // The load creates the table if it is missing and then replaces its rows.
        return await _sqliteCalendarSeasonFixtureService.LoadSqliteCalendarSeasonFixturesFromSqlServerAsync().ConfigureAwait(false);
    }
}
