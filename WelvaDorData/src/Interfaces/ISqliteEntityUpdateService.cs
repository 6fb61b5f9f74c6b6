using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// A queue of local changes, tagged by entity type, waiting to be pushed to the server.
    /// </summary>
    public interface ISqliteEntityUpdateService
    {
        /// <summary>
        /// Get all Sqlite entity updates which must be synced to SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteEntityUpdate>> GetSqliteEntityUpdatesAsync();
        /// <summary>
        /// Add a Sqlite entity update.
        /// </summary>
        Task AddAsync(SqliteEntityUpdate sqliteEntityUpdate);
        /// <summary>
        /// Updates Sqlite entity update.
        /// </summary>
        Task UpdateAsync(SqliteEntityUpdate sqliteEntityUpdate);
        /// <summary>
        /// Deletes a Sqlite entity update.
        /// </summary>
        Task DeleteAsync(int entityUpdateId);
        /// <summary>
        /// Deletes all Sqlite entity updates.
        /// </summary>
        Task DeleteAllAsync();
        /// <summary>
        /// Mark all records of a specific entity type as successfully synced.
        /// </summary>
        /// <param name="entityType">Example: "AffiliateLeague"</param>
        Task MarkAsSyncedByEntityTypeAsync(string entityType);
    }
}
