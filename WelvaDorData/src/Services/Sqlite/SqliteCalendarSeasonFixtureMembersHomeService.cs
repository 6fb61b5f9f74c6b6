/*
 * Copies home-side fixture member rows from the server API into a local SQLite table and reads
 * them back. The create method issues raw SQL through the database context. Listing, clearing and
 * syncing all go through the crud service. The load method fetches before it touches the table and
 * drops nothing, so an exception from the API call leaves the local rows as they were.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Serves and refreshes home-side fixture members through the shared crud service.
    /// </summary>
    public class SqliteCalendarSeasonFixtureMembersHomeService
    {
        /// <summary>
        /// Needed only by the create method, to run raw SQL outside the crud service.
        /// </summary>
        private readonly SqliteDbContext _dbContext;
        private readonly SqlServerCalendarSeasonFixtureMembersHomeService _sqlServerCalendarSeasonFixtureMembersHomeService;
        private readonly SqliteCrudService<SqliteCalendarSeasonFixtureMemberHome> _crudService;
        private readonly MapperService _mapperService;

        public SqliteCalendarSeasonFixtureMembersHomeService(
            SqliteDbContext dbContext,
            SqlServerCalendarSeasonFixtureMembersHomeService sqlServerCalendarSeasonFixtureMembersHomeService,
            SqliteCrudService<SqliteCalendarSeasonFixtureMemberHome> crudService,
            MapperService mapperService)
        {
            _dbContext = dbContext;
            _sqlServerCalendarSeasonFixtureMembersHomeService = sqlServerCalendarSeasonFixtureMembersHomeService;
            _crudService = crudService;
            _mapperService = mapperService;
        }

        /// <summary>
        /// Because of IF NOT EXISTS, a second call changes nothing, and an existing table keeps its
        /// old columns even if this schema is edited.
        /// </summary>
        public async Task EnsureSqliteCalendarSeasonFixtureMembersHomeTableAsync()
        {
            // Neither column is declared a primary key, so SQLite itself does not stop repeated
            // rows.
            var createSql = @"
                CREATE TABLE IF NOT EXISTS CalendarSeasonFixtureMembersHome (
                    CalendarSeasonFixtureId INTEGER NOT NULL,
                    HomeAssociationFederationAffiliateId INTEGER NOT NULL,
                    HomeAffiliateLeagueId INTEGER NOT NULL,
                    HomeMemberId INTEGER NOT NULL,
                    HomeMemberCode TEXT,
                    HomeMemberName TEXT,
                    HomeMemberSurname TEXT,
                    CalendarSeasonFixtureMemberId INTEGER NOT NULL
                );";
            await _dbContext.Database.ExecuteSqlRawAsync(createSql);
        }

        /// <summary>
        /// Returns every local row with no filtering by season, team or fixture.
        /// </summary>
        public async Task<List<SqliteCalendarSeasonFixtureMemberHome>> GetSqliteCalendarSeasonFixtureMembersHomeAsync()
        {
            return await _crudService.GetAllAsync();
        }

        public async Task DeleteAllCalendarSeasonFixtureMembersHomeAsync()
        {
            await _crudService.DeleteAllAsync();
        }

        /// <summary>
        /// No table is created here, so EnsureSqliteCalendarSeasonFixtureMembersHomeTableAsync must
        /// have run on a fresh database first.
        /// </summary>
        public async Task<IEnumerable<SqliteCalendarSeasonFixtureMemberHome>> LoadSqliteCalendarSeasonFixtureMembersHomeFromSqlServerAsync()
        {
            // Fetch SQL Server members
            var sqlServerCalendarSeasonFixtureMembers = await _sqlServerCalendarSeasonFixtureMembersHomeService.GetSqlServerCalendarSeasonFixtureMembersHomeFromApiAsync().ConfigureAwait(false);

            // The crud service applies the mapping delegate to each fetched row, and its result
            // becomes this method's return value.
            return await _crudService.SyncSqliteFromSqlServerAsync(
                sqlServerCalendarSeasonFixtureMembers, s => MapperService.MapSqlToSqliteCalendarSeasonFixtureMemberHome(s)).ConfigureAwait(false);

        }
    }
}
