/*
 * Keeps a local SQLite copy of calendar season fixtures. A load ensures the table exists through
 * raw SQL, fetches fixtures through the SQL Server fixture service's API call, and passes them to
 * the CRUD service's sync method with the static MapperService mapping. Reads of all rows, the
 * ObservableCollection overload and delete-all go straight to the same CRUD service.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    public class SqliteCalendarSeasonFixtureService
    {
        /// <summary>
        /// Used only to execute the CREATE TABLE statement.
        /// </summary>
        private SqliteDbContext _dbContext;
        private SqliteCrudService<SqliteCalendarSeasonFixture> _crudService;
        private readonly SqlServerCalendarSeasonFixtureService _sqlServerCalendarSeasonFixtureService;

        public SqliteCalendarSeasonFixtureService(
            SqliteDbContext dbContext,
            SqlServerCalendarSeasonFixtureService sqlServerCalendarSeasonFixtureService,
            SqliteCrudService<SqliteCalendarSeasonFixture> crudService,
            MapperService mapperService)
        {
            _dbContext = dbContext;
            _crudService = crudService;
            _sqlServerCalendarSeasonFixtureService = sqlServerCalendarSeasonFixtureService;
        }

        public async Task<List<SqliteCalendarSeasonFixture>> GetSqliteCalendarSeasonFixturesAsync()
        {
            return await _crudService.GetAllAsync();
        }
        /// <summary>
        /// Overload that returns an ObservableCollection; count is passed unchanged to
        /// GetAllObservableAsync.
        /// </summary>
        public async Task<ObservableCollection<SqliteCalendarSeasonFixture>> GetSqliteCalendarSeasonFixturesAsync(int count)
        {
            return await _crudService.GetAllObservableAsync(count).ConfigureAwait(false);
        }

        public async Task DeleteAllCalendarSeasonFixturesAsync()
        {
            await _crudService.DeleteAllAsync();
        }

        public async Task<IEnumerable<SqliteCalendarSeasonFixture>> LoadSqliteCalendarSeasonFixturesFromSqlServerAsync()
        {
            // Runs before the fetch so the sync has a table to write to, even on a database that
            // has never held fixtures.
            await EnsureSqliteCalendarSeasonFixturesTableAsync().ConfigureAwait(false);

            // Fetch SQL Server members
            var sqlServerCalendarSeasonFixtures = await _sqlServerCalendarSeasonFixtureService.GetSqlServerCalendarSeasonFixturesFromApiAsync().ConfigureAwait(false);

            // The generic arguments name the source and target types explicitly. The result is
            // whatever the sync returns for the mapped set.
            return await _crudService
                .SyncSqliteFromSqlServerAsync<SqlServerCalendarSeasonFixture, SqliteCalendarSeasonFixture>(
                    sqlServerCalendarSeasonFixtures,
                    s => MapperService.MapSqlToSqliteCalendarSeasonFixture(s))
                .ConfigureAwait(false);
        }
        public async Task EnsureSqliteCalendarSeasonFixturesTableAsync()
        {
            // Every column is NOT NULL except FixtureDateTime, which is stored as TEXT.
            // VenueActive falls back to 0 when an insert omits it, so inserts must supply every
            // other non-null column. Because of IF NOT EXISTS, editing this schema does not change
            // a table that is already present.
            var createSql = @"CREATE TABLE IF NOT EXISTS CalendarSeasonFixtures (
                CalendarSeasonFixtureId INTEGER NOT NULL PRIMARY KEY,
                CalendarSeasonName TEXT NOT NULL,
                CalendarSeasonDescription TEXT NOT NULL,
                CalendarSeasonCurrent INTEGER NOT NULL,
                CalendarSeasonCcyy INTEGER NOT NULL,
                FederationVenueId INTEGER NOT NULL,
                TechTableAssociationMemberId INTEGER NOT NULL,
                AwayUmpireAssociationMemberId INTEGER NOT NULL,
                HomeUmpireAssociationMemberId INTEGER NOT NULL,
                FederationVenueName TEXT NOT NULL,
                AwayAffiliateLeagueV1Id INTEGER NOT NULL,
                AwayAffiliateName TEXT NOT NULL,
                AwayAffiliateLeagueName TEXT NOT NULL,
                AwayAffiliateLeagueDescription TEXT NOT NULL,
                HomeAffiliateLeagueV1Id INTEGER NOT NULL,
                HomeAffiliateName TEXT NOT NULL,
                HomeAffiliateLeagueName TEXT NOT NULL,
                HomeAffiliateLeagueDescription TEXT NOT NULL,
                VenueActive INTEGER NOT NULL DEFAULT 0,
                FixtureDateTime TEXT
            );";
            // The statement has no parameters, so it is sent as written.
            await _dbContext.Database.ExecuteSqlRawAsync(createSql);
        }
    }
}
