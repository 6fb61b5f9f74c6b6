/*
 * Declares two per-season reads of league standings: one loads them from SQL Server and the other
 * reads the SQLite copy.
 */
namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteLeagueStandingsService
    {
        Task<IEnumerable<Models.Sqlite.SqliteLeagueStandings>> LoadSqliteLeagueStandingsFromSqlServerAsync(int calendarSeasonId);

        Task<IEnumerable<Models.Sqlite.SqliteLeagueStandings>> GetSqliteLeagueStandingsFromSqliteAsync(int calendarSeasonId);

    }
}
