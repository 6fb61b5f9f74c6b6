/*
 * Rebuilds the local SQLite affiliate league table from SQL Server in one of two ways: by season
 * alone, through the loader's active-leagues method, or by a set of association federation
 * affiliate ids plus a season. Each method drops and recreates the table first, then returns what
 * the loader returns. Any exception from either step is written to the console by its message and
 * then rethrown, so callers still see the failure.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_AffiliateLeagueService : ISyncSqliteFromSql_AffiliateLeagueService
    {
        readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_AffiliateLeagueService(
            ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        /// <summary>
        /// This overload calls the active-leagues loader, unlike the id-based overload below.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeague>> RecreateAndLoadSqliteAffiliateLeaguesAsync(int calendarSeasonId)
        {
            try
            {
                await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateLeague>().ConfigureAwait(false);
                return await _sqliteAffiliateLeagueService.LoadSqliteAffiliateLeaguesActiveFromSqlServerAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred while recreating and loading SqliteAffiliateLeagues: {ex.Message}");
                // A bare throw keeps the original stack trace; the console line carries only the
                // message, not the stack.
                throw; 
            }
        }
        public async Task<IEnumerable<SqliteAffiliateLeague>> RecreateAndLoadSqliteAffiliateLeaguesAsync(IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId)
        {
            try
            {
                await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAffiliateLeague>().ConfigureAwait(false);
                // The id collection is handed to the loader as given, including when it is empty.
                return await _sqliteAffiliateLeagueService.LoadSqliteAffiliateLeaguesFromSqlServerAsync(associationFederationAffiliateIds,calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred while recreating and loading SqliteAffiliateLeagues: {ex.Message}");
                throw;
            }
        }
    }
}
