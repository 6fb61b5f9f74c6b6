using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps federation officials locally; the two loads wipe the table first, so any unsynced
    /// edits are lost.
    /// </summary>
    public interface ISqliteFederationOfficialService
    {
        /// <summary>
        /// Loads all Sqlite FederationOfficials from SqlServer and syncs to Sqlite database.
        /// Wipes existing records in table first.
        /// </summary>
        Task<IEnumerable<SqliteFederationOfficial>> LoadSqliteFederationOfficialsFromSqlServerAsync();
        /// <summary>
        /// Loads all Sqlite FederationOfficials who are TechTable, TechTableAdmin and id > 50 from SqlServer and syncs to Sqlite database.
        /// Wipes existing records in table first.
        /// </summary>
        Task<IEnumerable<SqliteFederationOfficial>> LoadSqliteTechTableAdminOfficialsFromSqlServerAsync();
        /// <summary>
        /// Gets all Sqlite Federation Officials from Sqlite database.
        /// </summary>
        Task<IEnumerable<SqliteFederationOfficial>> GetSqliteFederationOfficialsAsync();
        /// <summary>
        /// Gets all Sqlite Federation Officials from Sqlite database by calendar season Id.
        /// </summary>
        Task<IEnumerable<SqliteFederationOfficial>> GetSqliteFederationOfficialsBySeasonAsync(int calendarSeasonId);
        /// <summary>
        /// Adds a single Sqlite FederationOfficial to Sqlite database.
        /// </summary>
        Task AddSqliteFederationOfficialAsync(SqliteFederationOfficial official);
        /// <summary>
        /// Deletes a single Sqlite FederationOfficial from Sqlite database.
        /// </summary>
        Task DeleteSqliteFederationOfficialAsync(int federationOfficialId);
        /// <summary>
        /// Updates a single Sqlite FederationOfficial in Sqlite database.
        /// </summary>
        Task UpdateSqliteFederationOfficialAsync(SqliteFederationOfficial official);
        /// <summary>
        /// Gets all Sqlite Federation Officials that require synchronization with SQL Server.
        /// </summary>
        Task<IEnumerable<SqliteFederationOfficial>> GetOfficialsSyncRequiredAsync();
    }
}
