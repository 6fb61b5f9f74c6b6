using WelvaDor.Data.Models.Sqlite;
namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps federation broadcasts locally; add, update and delete report success as a boolean.
    /// </summary>
    public interface ISqliteFederationBroadcastService
    {
        /// <summary>
        /// Loads federation broadcasts from SqlServer and syncs to SQLite.
        /// </summary>
        Task<IEnumerable<SqliteFederationBroadcast>> LoadSqliteFederationBroadcastsFromSqlServerAsync();

        /// <summary>
        /// Gets all federation broadcasts from SQLite.
        /// </summary>
        Task<IEnumerable<SqliteFederationBroadcast>> GetSqliteFederationBroadcastsAsync();

        Task<bool> AddFederationBroadcastAsync(SqliteFederationBroadcast broadcast);

        Task<bool> UpdateFederationBroadcastAsync(SqliteFederationBroadcast broadcast);

        Task<bool> DeleteFederationBroadcastAsync(int broadcastId);
    }
}
