/*
 * Keeps a local SQLite copy of calendar season fixture members. A load first creates the table
 * with raw SQL if it is absent, then fetches records through the SQL Server service's API call. It
 * passes them to the CRUD service's sync method with the static MapperService mapping and returns
 * the sync result. The other methods read all rows, read them as an ObservableCollection, delete
 * all rows or add one row, and each delegates to the same CRUD service.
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

    public class SqliteCalendarSeasonFixtureMemberService
    {
        private readonly SqlServerCalendarSeasonFixtureMemberService _sqlServerCalendarSeasonFixtureMemberService;
        private readonly SqliteCrudService<SqliteCalendarSeasonFixtureMember> crudService;
        private readonly MapperService mapperService;
        /// <summary>
        /// Used only to run the table-creation SQL.
        /// </summary>
        private readonly SqliteDbContext dbContext;

        public SqliteCalendarSeasonFixtureMemberService(
            SqliteDbContext dbContext,
            SqlServerCalendarSeasonFixtureMemberService sqlServerCalendarSeasonFixtureMemberService,
            SqliteCrudService<SqliteCalendarSeasonFixtureMember> crudService,
            MapperService mapperService)
        {
            this.dbContext = dbContext;
            _sqlServerCalendarSeasonFixtureMemberService = sqlServerCalendarSeasonFixtureMemberService;
            this.crudService = crudService;
            this.mapperService = mapperService;
        }

        public async Task<List<SqliteCalendarSeasonFixtureMember>> GetSqliteCalendarSeasonFixtureMembersAsync()
        {
            return await crudService.GetAllAsync();
        }
        /// <summary>
        /// Overload that returns an ObservableCollection; count is passed unchanged to
        /// GetAllObservableAsync.
        /// </summary>
        public async Task<ObservableCollection<SqliteCalendarSeasonFixtureMember>> GetSqliteCalendarSeasonFixtureMembersAsync(int count)
        {
            return await crudService.GetAllObservableAsync(count).ConfigureAwait(false);
        }
        public async Task DeleteAllCalendarSeasonFixtureMembersAsync()
        {
            await crudService.DeleteAllAsync();
        }

        public async Task<IEnumerable<SqliteCalendarSeasonFixtureMember>> LoadSqliteCalendarSeasonFixtureMembersFromSqlServerAsync()
        {
            // The table must exist before the sync writes to it. On a fresh database this call
            // creates it, and on later calls IF NOT EXISTS makes it do nothing.
            await EnsureSqliteCalendarSeasonFixtureMembersTableAsync().ConfigureAwait(false);

            // Fetch SQL Server members
            var sqlServerCalendarSeasonFixtureMembers = await _sqlServerCalendarSeasonFixtureMemberService.GetSqlServerCalendarSeasonFixtureMembersFromApiAsync().ConfigureAwait(false);

            return await crudService
                .SyncSqliteFromSqlServerAsync<SqlServerCalendarSeasonFixtureMember, SqliteCalendarSeasonFixtureMember>(
                    sqlServerCalendarSeasonFixtureMembers,
                    s => MapperService.MapSqlToSqliteCalendarSeasonFixtureMember(s))
                .ConfigureAwait(false);
        }
        /// <summary>
        /// Returns true whenever AddAsync completes; a failure inside AddAsync surfaces as an
        /// exception, never as false.
        /// </summary>
        public async Task<bool> AddSqliteCalendarSeasonFixtureMembersFromSqlServerAsync(SqliteCalendarSeasonFixtureMember sqliteCalendarSeasonFixtureMember)
        {
            await crudService.AddAsync(sqliteCalendarSeasonFixtureMember).ConfigureAwait(false);
            return true;
        }

        public async Task EnsureSqliteCalendarSeasonFixtureMembersTableAsync()
        {
            // IF NOT EXISTS leaves an existing table untouched, so changing a column here has no
            // effect on a database where the table was already created.
            var createSql = @"CREATE TABLE IF NOT EXISTS CalendarSeasonFixtureMembers (
                CalendarSeasonFixtureMemberId INTEGER NOT NULL PRIMARY KEY,
                CalendarSeasonFixtureId INTEGER NOT NULL,
                AffiliateLeagueId INTEGER NOT NULL,
                MemberId INTEGER NOT NULL
            );";

            await dbContext.Database.ExecuteSqlRawAsync(createSql);
        }
    }
}
