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
    /// Serves and refreshes away-side fixture members, working through a crud service typed on the
    /// home member model.
    /// </summary>
    public class SqliteCalendarSeasonFixtureMembersAwayService
    {
        private readonly SqliteDbContext _dbContext;
        private readonly SqlServerCalendarSeasonFixtureMembersAwayService _sqlServerCalendarSeasonFixtureMembersAwayService;
        private readonly SqliteCrudService<SqliteCalendarSeasonFixtureMemberHome> _crudService;
        private readonly MapperService _mapperService;

        public SqliteCalendarSeasonFixtureMembersAwayService(
            SqliteDbContext dbContext,
            SqlServerCalendarSeasonFixtureMembersAwayService sqlServerCalendarSeasonFixtureMembersAwayService,
            SqliteCrudService<SqliteCalendarSeasonFixtureMemberHome> crudService,
            MapperService mapperService)
        {
            _dbContext = dbContext;
            _sqlServerCalendarSeasonFixtureMembersAwayService = sqlServerCalendarSeasonFixtureMembersAwayService;
            _crudService = crudService;
            _mapperService = mapperService;
        }

        public async Task EnsureSqliteCalendarSeasonFixtureMembersAwayTableAsync()
        {
            var createSql = @"
                CREATE TABLE IF NOT EXISTS CalendarSeasonFixtureMembersAway (
                    CalendarSeasonFixtureId INTEGER NOT NULL,
                    AwayAffiliateLeagueId INTEGER NOT NULL,
                    AwayMemberId INTEGER NOT NULL,
                    AwayMemberCode TEXT,
                    AwayMemberName TEXT,
                    AwayMemberSurname TEXT,
                    CalendarSeasonFixtureMemberId INTEGER NOT NULL
                );";
            await _dbContext.Database.ExecuteSqlRawAsync(createSql);
        }

        /// <summary>
        /// The season and league arguments are not used; every row is returned.
        /// </summary>
        public async Task<List<SqliteCalendarSeasonFixtureMemberHome>> GetSqliteCalendarSeasonFixtureMembersAwayAsync(
            int CalendarSeasonId, int AffiliateLeagueId )
        {
            return await _crudService.GetAllAsync();
        }

        public async Task DeleteAllCalendarSeasonFixtureMembersAwayAsync()
        {
            await _crudService.DeleteAllAsync();
        }

        /// <summary>
        /// The table is dropped and rebuilt before the fetch, so a failed API call afterwards
        /// leaves it empty.
        /// </summary>
        public async Task<IEnumerable<SqliteCalendarSeasonFixtureMember>> LoadSqliteCalendarSeasonFixtureMembersAwayFromSqlServerAsync()
        {
            await _crudService.DropAndRecreateTableCreatedAsync<SqliteCalendarSeasonFixtureMember>().ConfigureAwait(false);

            // Fetch SQL Server members
            var sqlServerCalendarSeasonFixtureMembers = await _sqlServerCalendarSeasonFixtureMembersAwayService.GetSqlServerCalendarSeasonFixtureMembersAwayFromApiAsync().ConfigureAwait(false);

            return await _crudService.SyncSqliteFromSqlServerAsync(
                sqlServerCalendarSeasonFixtureMembers, s => MapperService.MapSqlToSqliteCalendarSeasonFixtureMember(s)).ConfigureAwait(false);

        }
    }
}
