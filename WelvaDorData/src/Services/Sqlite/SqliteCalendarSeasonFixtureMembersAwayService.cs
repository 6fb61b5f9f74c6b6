/*
 * Copies away-side fixture member rows from the server API into a local SQLite table and reads
 * them back. The create method runs its own raw SQL through the database context. Reading,
 * clearing and loading go through the crud service. The load method rebuilds a table first, then
 * gives the fetched rows and a mapping delegate to the crud service to sync. The read method takes
 * the crud service's full result and filters it in memory by team.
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
    /// Serves and refreshes away-side fixture members through the shared crud service.
    /// </summary>
    public class SqliteCalendarSeasonFixtureMembersAwayService
    {
        /// <summary>
        /// Used only by the table-creation method, to run raw SQL outside the crud service.
        /// </summary>
        private readonly SqliteDbContext _dbContext;
        private readonly SqlServerCalendarSeasonFixtureMembersAwayService _sqlServerCalendarSeasonFixtureMembersAwayService;
        private readonly SqliteCrudService<SqliteCalendarSeasonFixtureMemberAway> _crudService;
        private readonly MapperService _mapperService;

        public SqliteCalendarSeasonFixtureMembersAwayService(
            SqliteDbContext dbContext,
            SqlServerCalendarSeasonFixtureMembersAwayService sqlServerCalendarSeasonFixtureMembersAwayService,
            SqliteCrudService<SqliteCalendarSeasonFixtureMemberAway> crudService,
            MapperService mapperService)
        {
            _dbContext = dbContext;
            _sqlServerCalendarSeasonFixtureMembersAwayService = sqlServerCalendarSeasonFixtureMembersAwayService;
            _crudService = crudService;
            _mapperService = mapperService;
        }

        /// <summary>
        /// Because of IF NOT EXISTS, a repeated call changes nothing, and a table that already
        /// exists keeps its old columns even if this schema is edited.
        /// </summary>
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
        /// Returns the away members of the given team. An away row holds no season of its own; the
        /// team (affiliate league) belongs to one season.
        /// </summary>
        public async Task<List<SqliteCalendarSeasonFixtureMemberAway>> GetSqliteCalendarSeasonFixtureMembersAwayAsync(
            int CalendarSeasonId, int AffiliateLeagueId )
        {
            // All rows are read and then filtered, so the cost grows with the whole table, and a
            // team id with no rows gives an empty list rather than null.
            return (await _crudService.GetAllAsync()).Where(m => m.AwayAffiliateLeagueId == AffiliateLeagueId).ToList();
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
            // This is awaited before the fetch starts, so the rebuild is finished before the crud
            // service writes any row.
            await _crudService.DropAndRecreateTableCreatedAsync<SqliteCalendarSeasonFixtureMember>().ConfigureAwait(false);

            // Fetch SQL Server members
            var sqlServerCalendarSeasonFixtureMembers = await _sqlServerCalendarSeasonFixtureMembersAwayService.GetSqlServerCalendarSeasonFixtureMembersAwayFromApiAsync().ConfigureAwait(false);

            // The crud service gets the fetched list and a delegate that maps each server row to a
            // local row; the rows it returns go straight back to the caller.
            return await _crudService.SyncSqliteFromSqlServerAsync(
                sqlServerCalendarSeasonFixtureMembers, s => MapperService.MapSqlToSqliteCalendarSeasonFixtureMember(s)).ConfigureAwait(false);

        }
    }
}
