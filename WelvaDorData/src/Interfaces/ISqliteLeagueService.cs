using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps the federation's leagues locally for offline lookup.
    /// </summary>
    public interface ISqliteLeagueService
    {
        /// <summary>
        /// Loads all Sqlite leagues from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteLeague>> LoadSqliteLeaguesFromSqlServerAsync();
        /// <summary>
        /// Gets all Sqlite leagues.
        /// </summary>
        Task<IEnumerable<SqliteLeague>> GetSqliteLeaguesAsync();
        /// <summary>
        /// Gets all Sqlite leagues.
        /// </summary>
        Task<IEnumerable<SqliteLeague>> GetSqliteLeaguesFromSqliteAsync();
    }
}
