/*
 * Answers calendar season queries from the local SQLite table. It refreshes that table from the
 * SQL Server season service's API data through the CRUD service's sync, using an instance
 * MapperService mapping. Every lookup loads all rows and searches them in memory. The current
 * season is the first row whose IsCurrent flag is set, in the order GetAllAsync returns them.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteCalendarSeasonService : ISqliteCalendarSeasonService
    {
        private readonly SqliteCrudService<SqliteCalendarSeason> _crudService;
        private readonly MapperService _mapperService;
        private readonly ISqlServerCalendarSeasonService _sqlServerCalendarSeasonService;

        public SqliteCalendarSeasonService(
            ISqlServerCalendarSeasonService sqlServerCalendarSeasonService,
            SqliteCrudService <SqliteCalendarSeason> crudService,
            MapperService mapperService)
        {
            _crudService = crudService;
            _mapperService = mapperService;
            _sqlServerCalendarSeasonService = sqlServerCalendarSeasonService;
        }

        /// <summary>
        /// Returns whatever the sync returns for the mapped seasons; the signature allows null.
        /// </summary>
        public async Task<IEnumerable<SqliteCalendarSeason>?> LoadSqliteCalendarSeasonsFromSqlServerAsync()
        {
            var sqlCalendarSeasons = await _sqlServerCalendarSeasonService.GetSqlServerCalendarSeasonsFromApiAsync().ConfigureAwait(false);

            return await _crudService.SyncSqliteFromSqlServerAsync(sqlCalendarSeasons,
                s => _mapperService.MapSqlToSqliteCalendarSeason(s))
                .ConfigureAwait(false);
        }

        public async Task<IEnumerable<SqliteCalendarSeason>> GetSqliteCalendarSeasonsAsync()
        {
            var response = await _crudService.GetAllAsync();
            return response;
        }

        public async Task<SqliteCalendarSeason?> GetCurrentCalendarSeasonFromSqliteAsync()
        {
            // If several rows are flagged current, the first in list order wins. Returns null when
            // no row is flagged or the table is empty.
            var allResults = await _crudService.GetAllAsync();

            return allResults
                .FirstOrDefault(x => x.IsCurrent);
        }

        /// <summary>
        /// The season flagged current, else the season with the highest id; null only when the
        /// local season table is empty.
        /// </summary>
        public async Task<SqliteCalendarSeason?> GetCurrentOrLatestCalendarSeasonFromSqliteAsync()
        {
            var allResults = await _crudService.GetAllAsync();

            // Example: ids 4, 7 and 9 with none flagged yield 9; if 7 is flagged, 7 is returned
            // even though 9 is higher.
            return allResults.FirstOrDefault(x => x.IsCurrent)
                ?? allResults.OrderByDescending(x => x.CalendarSeasonId).FirstOrDefault();
        }

        public async Task<int?> GetCurrentCalendarSeasonAsync()
        {
            var allResults = await _crudService.GetAllAsync();

            var response =  allResults
                .FirstOrDefault(x => x.IsCurrent);

            // Null both when the table is empty and when no row is flagged, so callers cannot tell
            // those cases apart.
            return response?.CalendarSeasonId;
        }

        /// <summary>
        /// The current calendar season, or null when none is flagged current.
        /// </summary>
        public async Task<SqliteCalendarSeason> GetSqliteCalendarSeasonAsync()
            => await GetCurrentCalendarSeasonFromSqliteAsync().ConfigureAwait(false);
    }
}
