/*
 * Keeps a local SQLite copy of federation officials and reads federation fixtures, adding any
 * missing columns when needed. MigrateColumnsAsync runs a fixed list of ALTER TABLE statements one
 * by one, skipping only those that fail because the column already exists or the table is absent.
 * It runs before each load from the SQL Server service and before adds and deletes, and after a
 * "no such column" error in the season query. Loads pass the fetched server views and a mapping
 * delegate to the CRUD service's sync routine. Deletion is soft: a row is flagged IsDelete and
 * SyncRequired, and GetOfficialsSyncRequiredAsync returns the flagged rows.
 */
using System.Collections.Generic;
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite;

 

public class SqliteFederationOfficialService : ISqliteFederationOfficialService
{
    /// <summary>
    /// Used only by the two load methods, which hand it the server rows and the mapping delegate to
    /// write into SQLite.
    /// </summary>
    private readonly SqliteCrudService<SqliteFederationOfficial> _crudService;
    private readonly ISqlServerFederationOfficialService _sqlServerFederationOfficialService;
    private readonly MapperService _mapperService;
    /// <summary>
    /// Every method that queries directly creates its own context and disposes it when the method
    /// ends, so no tracked entities carry over between calls.
    /// </summary>
    private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
    private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;

    public SqliteFederationOfficialService(SqliteCrudService<SqliteFederationOfficial> crudService,
        ISqlServerFederationOfficialService sqlServerFederationOfficialService,
        MapperService mapperService,
        IDbContextFactory<SqliteDbContext> ctxFactory,
        ISqliteDropAndRecreateTableService dropAndRecreateTableService)
    {
        _crudService = crudService;
        _mapperService = mapperService;
        _sqlServerFederationOfficialService = sqlServerFederationOfficialService;
        _ctxFactory = ctxFactory;
        _dropAndRecreateTableService = dropAndRecreateTableService;
    }

    // SQLite schema migration: add any missing columns that the entity model expects.
    // Checks each column individually to support partial schema states.
    private static readonly string[] _requiredColumns =
    [
        // SqliteFederationFixture new columns
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN FederationFixtureLeagueId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN FederationFixtureLeagueName TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireFullname TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireFullname TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireMemberid INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireMemberid INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireSignedOff INTEGER DEFAULT 0;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireSignOffTimestamp TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireSignOffName TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireSignedOff INTEGER DEFAULT 0;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireSignOffTimestamp TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireSignOffName TEXT;",
        // SqliteFederationOfficial new columns
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberEmail TEXT;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN IsUmpire INTEGER;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN IsTechTable INTEGER;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN SyncRequired INTEGER;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberName TEXT;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberSurname TEXT;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberFullname TEXT;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN MemberId INTEGER;",
        "ALTER TABLE SqliteFederationOfficials ADD COLUMN IsDelete INTEGER DEFAULT 0;",
        // SqliteCurrentSeasonMember new columns
        "ALTER TABLE SqliteCurrentSeasonMembers ADD COLUMN IsOfficial INTEGER;",
        "ALTER TABLE SqliteCurrentSeasonMembers ADD COLUMN IsTechTable INTEGER;",
        // SqliteFederationFixture coach/manager member IDs
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeTeamCoachMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeTeamManagerMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayTeamCoachMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayTeamManagerMemberId INTEGER;",
    ];

    /// <summary>
    /// SQLite has no ADD COLUMN IF NOT EXISTS, so each statement is simply tried and a "duplicate
    /// column name" failure means the column is already there. Example: if
    /// FederationFixtureLeagueId exists but the sign-off columns do not, the first statement is
    /// skipped and the rest are added. Any other SqliteException propagates and stops the remaining
    /// statements.
    /// </summary>
    private async Task MigrateColumnsAsync()
    {
        using SqliteDbContext ctx = _ctxFactory.CreateDbContext();
        // The connection comes from the context so the ALTER statements run against the same
        // database the context maps, and it is opened explicitly because raw commands need an open
        // connection.
        SqliteConnection conn = (SqliteConnection)ctx.Database.GetDbConnection();
        await conn.OpenAsync().ConfigureAwait(false);
        foreach (string sql in _requiredColumns)
        {
            // Each statement gets its own try so that one skipped column does not prevent the
            // later ones from being added.
            try
            {
                using SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (SqliteException ex) when (
                ex.Message.Contains("duplicate column name",  StringComparison.OrdinalIgnoreCase) ||
                ex.Message.Contains("no such table",           StringComparison.OrdinalIgnoreCase))
            {
                // Column already exists or table doesn't exist — both safe to skip
            }
        }
    }

    public async Task<IEnumerable<SqliteFederationFixture>?> GetSqliteFederationFixturesAsync(int federationId, int calendarSeasonId)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // IsDelete != true keeps rows whose flag is false or null, so only soft-deleted fixtures
        // are excluded.
        var fixtures = await ctx.Set<SqliteFederationFixture>()
            .Where(f => f.AssociationFederationId == federationId
                     && f.CalendarSeasonId == calendarSeasonId
                     && f.IsDelete != true)
            .ToListAsync().ConfigureAwait(false);
        // An empty result becomes null, so callers must check for null rather than for an empty
        // list.
        return fixtures.Count == 0 ? null : fixtures;
    }

    public async Task<IEnumerable<SqliteFederationOfficial>?> LoadSqliteFederationOfficialsFromSqlServerAsync()
    {
        // The migration runs first so the sync can write newer columns such as MemberEmail and
        // IsTechTable.
        await MigrateColumnsAsync().ConfigureAwait(false);
        var queryResponse = await _sqlServerFederationOfficialService.GetSqlServerFederationOfficialsFromApiAsync();

        // Whatever the sync returns is passed straight back to the caller.
        return await _crudService.SyncSqliteFromSqlServerAsync<SqlServerFederationOfficialView, SqliteFederationOfficial>(
            queryResponse, _mapperService.MapSqlToSqliteFederationOfficial).ConfigureAwait(false);
    }

    /// <summary>
    /// Same flow as the general load, but it fetches the tech-table admin list from the SQL Server
    /// service.
    /// </summary>
    public async Task<IEnumerable<SqliteFederationOfficial>?> LoadSqliteTechTableAdminOfficialsFromSqlServerAsync()
    {
        await MigrateColumnsAsync().ConfigureAwait(false);

        var queryResponse = await _sqlServerFederationOfficialService.GetSqlServerTechTableAdminOfficialsFromApiAsync();

        return await _crudService.SyncSqliteFromSqlServerAsync<SqlServerFederationOfficialView, SqliteFederationOfficial>(
            queryResponse, _mapperService.MapSqlToSqliteFederationOfficial).ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteFederationOfficial>?> GetSqliteFederationOfficialsAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // Not filtered, so soft-deleted rows are included, and an empty table gives null.
        var officials = await ctx.Set<SqliteFederationOfficial>().ToListAsync().ConfigureAwait(false);
        return officials.Count == 0 ? null : officials;
    }

    /// <summary>
    /// Unlike the other getters, this returns an empty list when nothing matches, never null.
    /// </summary>
    public async Task<IEnumerable<SqliteFederationOfficial>> GetSqliteFederationOfficialsBySeasonAsync(int calendarSeasonId)
    {
        bool columnMissing = false;
        using (var ctx = _ctxFactory.CreateDbContext())
        {
            try
            {
                return await ctx.Set<SqliteFederationOfficial>()
                    .Where(o => o.CalendarSeasonId == calendarSeasonId && o.IsDelete != true)
                    .ToListAsync().ConfigureAwait(false);
            }
            catch (Exception ex) when (ex.Message.Contains("no such column", StringComparison.OrdinalIgnoreCase))
            {
                // Only a flag is set here, so the first context is disposed before the migration
                // opens its own.
                columnMissing = true;
            }
        }
        if (columnMissing)
        {
            await MigrateColumnsAsync().ConfigureAwait(false);
            // The retry uses a fresh context, and a second failure is not caught.
            using var ctx = _ctxFactory.CreateDbContext();
            return await ctx.Set<SqliteFederationOfficial>()
                .Where(o => o.CalendarSeasonId == calendarSeasonId && o.IsDelete != true)
                .ToListAsync().ConfigureAwait(false);
        }
        throw new InvalidOperationException("unreachable");
    }

    /// <summary>
    /// Works as an upsert keyed on FederationOfficialId: a new id is added as given, and an
    /// existing row has its fields overwritten.
    /// </summary>
    public async Task AddSqliteFederationOfficialAsync(SqliteFederationOfficial official)
    {
        await MigrateColumnsAsync().ConfigureAwait(false);
        using var ctx = _ctxFactory.CreateDbContext();
        var existing = await ctx.Set<SqliteFederationOfficial>().FindAsync(official.FederationOfficialId).ConfigureAwait(false);
        if (existing == null)
            await ctx.Set<SqliteFederationOfficial>().AddAsync(official).ConfigureAwait(false);
        else
        {
            // A row that is soft-deleted and still waiting for sync keeps its state and the
            // incoming data is ignored, so a later sync still sees the deletion.
            if (existing.IsDelete == true && existing.SyncRequired == true) { await ctx.SaveChangesAsync().ConfigureAwait(false); return; }
            // IsDelete is not among the copied fields, so re-adding a deleted official does not
            // clear its stored delete flag.
            existing.FederationMemberV1Id = official.FederationMemberV1Id;
            existing.CalendarSeasonId     = official.CalendarSeasonId;
            existing.OfficialTypeId       = official.OfficialTypeId;
            existing.LastChangeDateTime   = official.LastChangeDateTime;
            existing.MemberEmail          = official.MemberEmail;
            existing.IsUmpire             = official.IsUmpire;
            existing.IsTechTable          = official.IsTechTable;
            existing.SyncRequired         = official.SyncRequired;
            existing.MemberId             = official.MemberId;
            existing.MemberName           = official.MemberName;
            existing.MemberSurname        = official.MemberSurname;
            existing.MemberFullname       = official.MemberFullname;
            ctx.Set<SqliteFederationOfficial>().Update(existing);
        }
        await ctx.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// An unknown id does nothing and reports nothing.
    /// </summary>
    public async Task DeleteSqliteFederationOfficialAsync(int federationOfficialId)
    {
        await MigrateColumnsAsync().ConfigureAwait(false);
        using var ctx = _ctxFactory.CreateDbContext();
        var existing = await ctx.Set<SqliteFederationOfficial>().FindAsync(federationOfficialId).ConfigureAwait(false);
        if (existing != null)
        {
            // The row is only flagged rather than removed, so the deletion remains visible to
            // GetOfficialsSyncRequiredAsync.
            existing.IsDelete             = true;
            existing.SyncRequired         = true;
            existing.LastChangeDateTime   = DateTime.UtcNow;
            ctx.Set<SqliteFederationOfficial>().Update(existing);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    public async Task UpdateSqliteFederationOfficialAsync(SqliteFederationOfficial official)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // Update attaches the given object and marks all of its properties modified, so every
        // column is written from it; no column migration runs here.
        ctx.Set<SqliteFederationOfficial>().Update(official);
        await ctx.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteFederationOfficial>> GetOfficialsSyncRequiredAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // Soft-deleted rows flagged for sync are included, and an empty result is an empty list.
        return await ctx.Set<SqliteFederationOfficial>()
            .Where(o => o.SyncRequired == true)
            .ToListAsync().ConfigureAwait(false);
    }
}
