using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps federation fixtures for one federation and season, and finds the ones edited locally
    /// that need pushing.
    /// </summary>
    public interface ISqliteFederationFixtureService
    {
        /// <summary>
        /// Loads Sqlite Federation Fixtures from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteFederationFixture>> FetchFromServerAsync(int federationId, int calendarSeasonId);
        /// <summary>
        /// Loads Sqlite Federation Fixtures from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteFederationFixture>> LoadSqliteFederationFixturesFromSqlServerAsync(int federationId, int calendarSeasonId);
        /// <summary>
        /// Gets all Sqlite FederationFixtures from Sqlite for a given federation and calendar season.
        /// </summary>
        Task<IEnumerable<SqliteFederationFixture>> GetSqliteFederationFixturesAsync(int federationId, int calendarSeasonId);
        /// <summary>
        /// Gets all Sqlite FederationFixtures by CalendarSeason.
        /// </summary>
        Task<IEnumerable<SqliteFederationFixture>> GetFederationFixturesByCalendarSeasonAsync(int calendarSeasonId);
        /// <summary>
        /// Gets all Sqlite federation fixtures that require synchronization with SQL Server.
        /// </summary>
        Task<IEnumerable<SqliteFederationFixture>> GetFixturesSyncRequiredAsync();

        /// <summary>
        /// Edits made through these methods are picked up by the sync-required query.
        /// </summary>
        Task UpdateAsync(SqliteFederationFixture fixture);
        Task InsertAsync(SqliteFederationFixture fixture);
        /// <summary>
        /// Returns null when no fixture with that id is stored locally.
        /// </summary>
        Task<SqliteFederationFixture?> GetFixtureByIdAsync(int federationFixtureId);
    }
}
