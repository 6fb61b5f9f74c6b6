/*
 * Keeps league standings for a calendar season in the local SQLite table. Loading fetches that
 * season's standings from the server service and syncs them through the generic CRUD service with
 * a mapper. Reading loads every local row and then filters and sorts them in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteLeagueStandingsService : ISqliteLeagueStandingsService
    {
        private ISqlServerLeagueStandingsService _sqlServerLeagueStandingsService;
        private SqliteCrudService<SqliteLeagueStandings> _sqliteCrudService;
        private MapperService _mapperService;

        public SqliteLeagueStandingsService(
            ISqlServerLeagueStandingsService sqlServerLeagueStandingsService,
            SqliteCrudService<SqliteLeagueStandings> sqliteCrudService,
            MapperService mapperService
        )
        {
            _sqlServerLeagueStandingsService = sqlServerLeagueStandingsService;
            _sqliteCrudService = sqliteCrudService;
            _mapperService = mapperService;
        }

        public async Task<IEnumerable<SqliteLeagueStandings>> LoadSqliteLeagueStandingsFromSqlServerAsync(int calendarSeasonId)
        {
            // Only the requested season is fetched from the server; the sync receives just those
            // records.
            var sqlServers = await _sqlServerLeagueStandingsService.GetLeagueStandingsByCalendarSeasonAsync(calendarSeasonId).ConfigureAwait(false);
            var result = await _sqliteCrudService.SyncSqliteFromSqlServerAsync(sqlServers, s => _mapperService.MapSqlToSqliteLeagueStandings(s)).ConfigureAwait(false);
            return result;
        }

        public async Task<IEnumerable<SqliteLeagueStandings>> GetSqliteLeagueStandingsFromSqliteAsync(int calendarSeasonId)
        {
            var result = await _sqliteCrudService.GetAllAsync().ConfigureAwait(false);
            // Filtering happens after every row has been loaded. The sort is ascending, so
            // position 1 comes first, and the query is deferred until the caller enumerates it.
            return result.Where(x => x.CalendarSeasonId == calendarSeasonId).OrderBy(x => x.Position);
        }
    }
}
