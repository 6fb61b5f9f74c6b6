/*
 * Refreshes local SQLite federation fixtures for one federation and season, but only when the
 * server has something to give. It first fetches from the server; an empty result keeps the local
 * table and returns its rows for the season, while a non-empty result drops and recreates the
 * table and loads fresh fixtures.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FederationFixtureService : ISyncSqliteFromSql_FederationFixtureService
    {
        readonly ISqliteFederationFixtureService _sqliteFederationFixtureService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FederationFixtureService(
            ISqliteFederationFixtureService sqliteFederationFixtureService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFederationFixtureService = sqliteFederationFixtureService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteFederationFixture>> RecreateAndLoadSqliteFederationFixturesAsync(int federationId, int calendarSeasonId)
        {
			// ToList materializes the fetched fixtures only to count them, and a null result would
			// throw here. Example: zero fixtures returned means no drop happens.
			if ((await _sqliteFederationFixtureService.FetchFromServerAsync(federationId,calendarSeasonId).ConfigureAwait(false)).ToList().Count == 0)
			{
				Console.WriteLine("[SyncFederationFixtures] Server returned 0 fixtures — keeping existing local data.");
				// The fallback reads local rows by calendarSeasonId only.
				return await _sqliteFederationFixtureService.GetFederationFixturesByCalendarSeasonAsync(calendarSeasonId).ConfigureAwait(false);
			}
			else
			{
				await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFederationFixture>().ConfigureAwait(false);
				return await _sqliteFederationFixtureService.LoadSqliteFederationFixturesFromSqlServerAsync(federationId,calendarSeasonId).ConfigureAwait(false);
			}
		}
	}

}
