using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps the card offence lookup list locally for recording cards in matches while offline.
    /// </summary>
    public interface ISqliteCardOffenceService
    {
        /// <summary>
        /// Loads all Sqlite card offences from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteCardOffence>> LoadSqliteCardOffencesFromSqlServerAsync();
        /// <summary>
        /// Gets all Sqlite card offences.
        /// </summary>
        Task<IEnumerable<SqliteCardOffence>> GetSqliteCardOffencesAsync();
    }
}
