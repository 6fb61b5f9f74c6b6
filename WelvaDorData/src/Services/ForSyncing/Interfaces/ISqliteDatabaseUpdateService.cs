using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces
{
    /// <summary>
    /// Same name as the interface in WelvaDor.Data.Interfaces but a different contract; the
    /// namespace decides which one is used.
    /// </summary>
    public interface ISqliteDatabaseUpdateService
    {
        /// <summary>
        /// Gets the last date and time Sqlite database was updated from SqlServerDatabaseUpdate server.
        /// </summary>
        Task<SqliteDatabaseUpdate> CheckSqliteDatabaseUpdateAsync(SqlServerDatabaseUpdate sqlServerDatabaseUpdateResponse);
        Task<SqliteDatabaseUpdate> AddSqliteDatabaseUpdateAsync(SqlServerDatabaseUpdate lastSqlServerDatabaseUpdate);
        /// <summary>
        /// Rebuilds the update table before loading, so local update history is replaced.
        /// </summary>
        Task<IEnumerable<SqliteDatabaseUpdate>> RecreateAndLoadSqliteDatabaseUpdatesAsync();
    }
}
