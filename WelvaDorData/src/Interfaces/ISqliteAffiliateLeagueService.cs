/*
 * Contract for affiliate league records. Load methods fetch SqliteAffiliateLeague records from
 * SqlServer, filtered by one affiliate id, by a set of affiliate ids with a season, or by season
 * alone. Get methods read records back. Add, Update and Delete change single records by instance
 * or id.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteAffiliateLeagueService
    {
        Task<IEnumerable<SqliteAffiliateLeague>> LoadSqliteAffiliateLeaguesFromSqlServerAsync(int associationFederationAffiliateId);
        Task<IEnumerable<SqliteAffiliateLeague>> LoadSqliteAffiliateLeaguesFromSqlServerAsync(IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId);
        Task<IEnumerable<SqliteAffiliateLeague>> LoadSqliteAffiliateLeaguesActiveFromSqlServerAsync(int calendarSeasonId);

        Task<IEnumerable<SqliteAffiliateLeague>> GetSqliteAffiliateLeaguesAsync(int associationFedeartionAffiliateLeagueId);
        Task<IEnumerable<SqliteAffiliateLeague>> GetSqliteAffiliateLeaguesFromSqliteAsync(int associationFedeartionAffiliateLeagueId);
        /// <summary>
        /// Takes a set of affiliate ids rather than the single id the other getters take.
        /// </summary>
        Task<IEnumerable<SqliteAffiliateLeague>> GetSqliteAffiliateLeaguesSyncRequiredFromSqliteAsync(IEnumerable<int> affiliateIds);
        Task<IEnumerable<SqliteAffiliateLeague>> GetAllSqliteAffiliateLeaguesAsync();
        Task AddSqliteAffiliateLeagueAsync(SqliteAffiliateLeague affiliateLeague);
        Task<SqliteAffiliateLeague> GetSqliteAffiliateLeagueByIdAsync(int affiliateLeagueId);
        Task UpdateSqliteAffiliateLeagueAsync(SqliteAffiliateLeague affiliateLeague);
        Task DeleteSqliteAffiliateLeagueAsync(int affiliateLeagueId);
        Task UpdateAffiliateLeagueSyncRequiredAsync(SqliteAffiliateLeague affiliateLeague);
        /// <summary>
        /// Returns a ReadOnlySpan of Task rather than a Task, so callers cannot await it directly.
        /// As a ref struct it also cannot be stored in a field or held across an await.
        /// </summary>
        ReadOnlySpan<Task> GetDetailsByIdAsync(int affiliateLeagueId_Home);
    }
}
