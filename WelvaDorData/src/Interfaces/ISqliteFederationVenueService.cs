using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps federation venues locally; add, update and delete report success as a boolean.
    /// </summary>
    public interface ISqliteFederationVenueService
    {
        /// <summary>
        /// Loads federation venues from SqlServer and syncs to SQLite.
        /// </summary>
        Task<IEnumerable<SqliteFederationVenue>> LoadSqliteFederationVenuesFromSqlServerAsync();

        /// <summary>
        /// Gets all federation venues from SQLite.
        /// </summary>
        Task<IEnumerable<SqliteFederationVenue>> GetSqliteFederationVenuesAsync();

        Task<bool> AddFederationVenueAsync(SqliteFederationVenue venue);

        Task<bool> UpdateFederationVenueAsync(SqliteFederationVenue venue);

        Task<bool> DeleteFederationVenueAsync(int venueId);
    }
}
