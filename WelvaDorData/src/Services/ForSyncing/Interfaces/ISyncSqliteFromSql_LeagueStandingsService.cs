/*
 * Declares one async loader that returns Sqlite league standings rows for a single calendar season
 * id.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_LeagueStandingsService
{
    Task<IEnumerable<SqliteLeagueStandings>> RecreateAndLoadSqliteLeagueStandingsAsync(int calendarSeasonId);
}
