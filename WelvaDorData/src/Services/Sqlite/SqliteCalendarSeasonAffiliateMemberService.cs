/*
 * Serves calendar season affiliate members from the local SQLite table through a generic CRUD
 * service, and refreshes that table from records fetched through the SQL Server service's API
 * call. A refresh passes the fetched records to the CRUD service's sync method, along with an
 * instance mapping from MapperService, and returns the sync's result. The season/affiliate/gender
 * lookup loads every local row and filters it in memory, so it sees only what the last refresh
 * stored.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;

    public class SqliteCalendarSeasonAffiliateMemberService
    {
        private readonly SqlServerCalendarSeasonAffiliateMemberService sqlServerCalendarSeasonAffiliateMemberService;
        private readonly SqliteCrudService<SqliteCalendarSeasonAffiliateMember> crudService;
        private readonly MapperService mapperService;

        public SqliteCalendarSeasonAffiliateMemberService(
            SqliteDbContext dbContext,
            SqlServerCalendarSeasonAffiliateMemberService sqlServerCalendarSeasonAffiliateMemberService,
            SqliteCrudService<SqliteCalendarSeasonAffiliateMember> crudSqliteCalendarSeasonAffiliateMemberService,
            MapperService mapperService)
        {
            this.sqlServerCalendarSeasonAffiliateMemberService = sqlServerCalendarSeasonAffiliateMemberService;
            this.crudService = crudSqliteCalendarSeasonAffiliateMemberService;
            this.mapperService = mapperService;
        }

        public async Task<List<SqliteCalendarSeasonAffiliateMember>> GetSqliteCalendarSeasonAffiliateMembersAsync()
        {
            return await crudService.GetAllAsync();
        }

        public async Task DeleteAllCalendarSeasonAffiliateMembersAsync()
        {
            await crudService.DeleteAllAsync();
        }

        /// <summary>
        /// Fetches first, then syncs. The sync receives the whole fetched set at once and maps each
        /// item with MapSqlToSqliteCalendarSeasonAffiliateMember.
        /// </summary>
        public async Task<IEnumerable<SqliteCalendarSeasonAffiliateMember>> LoadSqliteCalendarSeasonAffiliateMembersFromSqlServerAsync()
        {
            // Fetch SQL Server members
            var sqlServerCalendarSeasonAffiliateMembers = await sqlServerCalendarSeasonAffiliateMemberService.GetSqlServerCalendarSeasonAffiliateMembersFromApiAsync().ConfigureAwait(false);

            // Sync SQLite database with SQL Server data
            return await crudService.SyncSqliteFromSqlServerAsync(
                sqlServerCalendarSeasonAffiliateMembers,
                s => mapperService.MapSqlToSqliteCalendarSeasonAffiliateMember(s))
                                  .ConfigureAwait(false);
        }

        /// <summary>
        /// Reads only the local table; this method makes no SQL Server call. Example: season 3,
        /// affiliate 7 and genderId 2 keep only rows where all three values match, while genderId
        /// null keeps every gender for season 3 and affiliate 7.
        /// </summary>
        public async Task<IEnumerable<SqliteCalendarSeasonAffiliateMember>> GetSqliteCalendarSeasonAffiliateMembersByCalendarSeasonAndGenderFromSqlServerAsync(int calendarSeasonId, int affiliateId, int? genderId = null)
        {
            // Loads the whole table. The returned sequence is a deferred filter over this list, so
            // enumerating it twice filters the same list again without another database read.
            var allResults = await crudService.GetAllAsync();

            // A null genderId skips the gender test, so members of every gender are returned.
            return allResults
                .Where(s => s.CalendarSeasonId == calendarSeasonId && s.AssociationFederationAffiliateId == affiliateId &&
                        (genderId == null || s.GenderId == genderId));
        }
    }
}
