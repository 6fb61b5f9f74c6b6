using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Records when the local store was last refreshed from the server, so the app can decide
    /// whether it must reload.
    /// </summary>
    public interface ISqliteDatabaseUpdateService
    {
        /// <summary>
        /// Loads all Sqlite database updates from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteDatabaseUpdate>> LoadSqliteDatabaseUpdatesFromSqlServerAsync();

        /// <summary>
        /// Gets all Sqlite database updates.
        /// </summary>
        Task<IEnumerable<SqliteDatabaseUpdate>> GetSqliteDatabaseUpdatesAsync();

        /// <summary>
        /// Gets the latest Sqlite database update.
        /// </summary>
        Task<SqliteDatabaseUpdate> GetSqliteDatabaseUpdateAsync();

        /// <summary>
        /// Checks whether a Sqlite database update is required.
        /// </summary>
        Task<SqliteDatabaseUpdate> CheckSqliteDatabaseUpdateAsync(SqlServerDatabaseUpdate lastSqlServerDatabaseUpdate);
        /// <summary>
        /// Stores the server's update record locally as the new reference point.
        /// </summary>
        Task<SqliteDatabaseUpdate> AddSqliteDatabaseUpdateAsync(SqlServerDatabaseUpdate sqlServerDatabaseUpdateResponse);
        /// <summary>
        /// Update timestamps tracked separately for the server side, used by the push direction of
        /// sync.
        /// </summary>
        Task<SqliteDatabaseUpdate> GetSqliteLastDatabaseUpdateOnSqlServerAsync();
        Task UpdateSqliteDatabaseUpdateOnSqlServerAsync(SqliteDatabaseUpdate lastSqlServerUpdate);
        /// <summary>
        /// The last successful update is separate from the last attempt, so a failed refresh does
        /// not hide stale data.
        /// </summary>
        Task<SqliteDatabaseUpdate> GetSqliteLastSuccessfullDatabaseUpdateAsync();
        Task<SqliteDatabaseUpdate> GetSqliteLastDatabaseUpdateAsync();
        Task AddSqliteDatabaseUpdateOnSqlServerAsync(SqliteDatabaseUpdate lastSqlServerUpdate);
    }
}
