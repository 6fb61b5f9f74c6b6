using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Contract for feature flags in the local store.
    /// </summary>
    public interface ISqliteFeatureflagService
    {
        /// <summary>
        /// Retrieves all feature flag items from the SQLite database.
        /// </summary>
        /// <returns>An enumerable collection of SQLite featureflags.</returns>
        Task<IEnumerable<SqliteFeatureflag>> GetSqliteFeatureflagsAsync();

        /// <summary>
        /// Retrieves all feature flags from the API asynchronously.
        /// </summary>
        /// <returns>Feature flags</returns>
        Task<IEnumerable<SqliteFeatureflag>> LoadSqliteFeatureflagsFromSqlServerAsync();
    }
}
