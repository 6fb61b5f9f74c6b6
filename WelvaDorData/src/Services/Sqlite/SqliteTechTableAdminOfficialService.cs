/*
 * Keeps the local SQLite copy of federation officials in step with the remote API, and serves
 * reads, upserts and deletes through short-lived EF Core contexts from the factory.
 * MigrateColumnsAsync adds columns that older database files lack. The load and add paths run it
 * first, while reads run it only after a "no such column" failure and then retry once. Loading
 * pulls the list through the SQL Server service, whose 15-minute cache can return data without a
 * network call, and hands mapping and storage to the generic CRUD service.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Converters;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteTechTableAdminOfficialService : ISqliteTechTableAdminOfficialService
    {
        private readonly SqliteCrudService<SqliteFederationOfficial> _crudService;
        private readonly ISqlServerTechTableAdminOfficialService _sqlServerTechTableAdminOfficialService;
        private readonly MapperService _mapperService;
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;

        /// <summary>
        /// All dependencies are injected. Each database operation creates and disposes its own
        /// context from _ctxFactory rather than holding one.
        /// </summary>
        public SqliteTechTableAdminOfficialService(SqliteCrudService<SqliteFederationOfficial> crudService, ISqlServerTechTableAdminOfficialService sqlServerTechTableAdminOfficialService, MapperService mapperService, IDbContextFactory<SqliteDbContext> ctxFactory,
            ISqliteDropAndRecreateTableService dropAndRecreateTableService)
        {
            _crudService = crudService;
            _mapperService = mapperService;
            _sqlServerTechTableAdminOfficialService = sqlServerTechTableAdminOfficialService;
            _ctxFactory = ctxFactory;
            _dropAndRecreateTableService = dropAndRecreateTableService;
        }

        // ---------- MIGRATE ----------
        private static readonly string[] _requiredColumns =
        {
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN FederationFixtureLeagueId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN FederationFixtureLeagueName TEXT;",
        // ADD MISSING COLUMNS FOR CACHING FIX
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberEmail TEXT;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN IsUmpire INTEGER;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN IsTechTable INTEGER;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN SyncRequired INTEGER;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberName TEXT;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberSurname TEXT;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberFullname TEXT;",
        // ADD MISSING COLUMNS FOR SqliteCurrentSeasonMembers
        "ALTER TABLE SqliteCurrentSeasonMembers ADD COLUMN IsOfficial INTEGER;",
        "ALTER TABLE SqliteCurrentSeasonMembers ADD COLUMN IsTechTable INTEGER;"
    };
        /// <summary>
        /// Runs each ALTER TABLE in _requiredColumns in order on one opened connection, covering
        /// three tables. SQLite has no ADD COLUMN IF NOT EXISTS, so a column that already exists
        /// raises a duplicate-column error, which is swallowed; this makes the method repeatable.
        /// Any other SqliteException stops the loop and leaves the later statements unrun.
        /// </summary>
        private async Task MigrateColumnsAsync()
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            // The cast requires the context to be configured for Microsoft.Data.Sqlite. Commands
            // run directly on this connection, outside EF change tracking.
            var conn = (SqliteConnection)ctx.Database.GetDbConnection();
            await conn.OpenAsync().ConfigureAwait(false);

            foreach (var sql in _requiredColumns)
            {
                try
                {
                    await using var cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
                catch (SqliteException ex) when (ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase))
                {
                    /* already exists – skip */
                }
            }
        }

        // ---------- FETCH FROM SQL SERVER ----------
        public async Task<IEnumerable<SqliteFederationOfficial>> LoadSqliteTechTableAdminOfficialsFromSqlServerAsync()
        {
            // Brings the schema up to date before the sync writes rows that may fill the added
            // columns.
            await MigrateColumnsAsync().ConfigureAwait(false);

            // May come from the remote service's in-memory cache. Exceptions such as
            // TimeoutException propagate unchanged, and then no rows are synced.
            var sqlServerTechTableAdminOfficials = await _sqlServerTechTableAdminOfficialService.GetSqlServerTechTableAdminOfficialsFromApiAsync();
            // USING MAPPER SERVICE
            return await _crudService.SyncSqliteFromSqlServerAsync(
                sqlServerRecords: sqlServerTechTableAdminOfficials,
                mapFunc: s => _mapperService.MapSqlToSqliteFederationOfficial(s)).ConfigureAwait(false);
        }

        // ---------- READ ----------
        public async Task<IEnumerable<SqliteFederationOfficial>> GetSqliteTechTableAdminOfficialsAsync()
        {
            // 1. FIRST ATTEMPT: READ
            try
            {
                await using var ctx = _ctxFactory.CreateDbContext();
                // A read against a table missing a mapped column fails with a "no such column"
                // error. Only that message is caught; any other exception propagates.
                return await ctx.Set<SqliteFederationOfficial>().ToListAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex.Message.Contains("no such column", StringComparison.OrdinalIgnoreCase))
            {
                // Fall through
            }

            // 2. SCHEMA ERROR: Attempt to fix it
            await MigrateColumnsAsync().ConfigureAwait(false);

            // 3. RETRY: READ
            await using var freshCtx = _ctxFactory.CreateDbContext();
            // Uses a fresh context after the migration. If this retry also fails, the exception
            // propagates without another attempt.
            return await freshCtx.Set<SqliteFederationOfficial>().ToListAsync().ConfigureAwait(false);
        }

        public async Task<IEnumerable<SqliteFederationOfficial>> GetSqliteTechTableAdminOfficialsBySeasonAsync(int calendarSeasonId)
        {
            // 1. FIRST ATTEMPT: READ
            try
            {
                await using var ctx = _ctxFactory.CreateDbContext();
                // Follows the same read, migrate and retry sequence as
                // GetSqliteTechTableAdminOfficialsAsync, filtered in the query to rows whose
                // CalendarSeasonId equals the argument. An unknown season yields an empty list.
                return await ctx.Set<SqliteFederationOfficial>()
                    .Where(o => o.CalendarSeasonId == calendarSeasonId)
                    .ToListAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex.Message.Contains("no such column", StringComparison.OrdinalIgnoreCase))
            {
                // Fall through
            }

            // 2. SCHEMA ERROR: Attempt to fix it
            await MigrateColumnsAsync().ConfigureAwait(false);

            // 3. RETRY: READ
            await using var freshCtx = _ctxFactory.CreateDbContext();
            return await freshCtx.Set<SqliteFederationOfficial>()
                    .Where(o => o.CalendarSeasonId == calendarSeasonId)
                    .ToListAsync().ConfigureAwait(false);
        }

        // ---------- CRUD ----------
        public async Task AddSqliteTechTableAdminOfficialAsync(SqliteFederationOfficial official)
        {
            // Runs on every add, so each call makes one ALTER attempt per listed column before the
            // upsert.
            await MigrateColumnsAsync().ConfigureAwait(false);
            await using var ctx = _ctxFactory.CreateDbContext();

            // FindAsync looks up by primary key, so FederationOfficialId decides between insert
            // and update.
            var existing = await ctx.Set<SqliteFederationOfficial>()
                .FindAsync(official.FederationOfficialId)
                .ConfigureAwait(false);

            if (existing == null)
            {
                await ctx.Set<SqliteFederationOfficial>().AddAsync(official).ConfigureAwait(false);
            }
            else
            {
                // Update only the mutable columns
                existing.FederationMemberV1Id = official.FederationMemberV1Id;
                existing.CalendarSeasonId = official.CalendarSeasonId;
                existing.OfficialTypeId = official.OfficialTypeId;
                existing.LastChangeDateTime = official.LastChangeDateTime;
                existing.MemberEmail = official.MemberEmail;
                existing.IsUmpire = official.IsUmpire;
                existing.IsTechTable = official.IsTechTable;
                existing.SyncRequired = official.SyncRequired;
                // Update marks every property of the tracked entity as modified, so SaveChanges
                // writes all columns. The name columns are not copied above, so they keep their
                // stored values.
                ctx.Set<SqliteFederationOfficial>().Update(existing);
            }
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes by primary key. An unknown id does nothing and skips SaveChanges. Unlike add, it
        /// does not run the column migration first.
        /// </summary>
        public async Task DeleteSqliteTechTableAdminOfficialsAsync(int federationOfficialId)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var o = await ctx.Set<SqliteFederationOfficial>()
                .FindAsync(federationOfficialId)
                .ConfigureAwait(false);

            if (o != null)
            {
                ctx.Set<SqliteFederationOfficial>().Remove(o);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }
    }
}
