/*
 * Keeps a local SQLite table of federation fixtures in step with the SQL Server fixture service.
 * It reads filtered lists from the table, fills the table from that service's API results, and
 * inserts or updates single rows. Each call builds its own short-lived context from the factory,
 * and list reads sort newest fixture first after loading. Inserts and updates retry once after
 * adding any columns the table lacks, using the ALTER TABLE list at the bottom, so an older local
 * database gains the columns the model now maps.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteFederationFixtureService : ISqliteFederationFixtureService
{
    /// <summary>
    /// Generic CRUD helper; here it is used only for the bulk sync of mapped API rows into SQLite.
    /// </summary>
    private readonly SqliteCrudService<SqliteFederationFixture> _crudService;
    private readonly ISqlServerFederationFixtureService _sqlServerFederationFixtureService;
    private readonly MapperService _mapperService;
    /// <summary>
    /// Every method creates and disposes its own context, so no tracked entities carry over between
    /// calls.
    /// </summary>
    private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
    private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;

    public SqliteFederationFixtureService(SqliteCrudService<SqliteFederationFixture> crudService,
                                          ISqlServerFederationFixtureService sqlServerFederationFixtureService,
                                          MapperService mapperService,
                                          IDbContextFactory<SqliteDbContext> ctxFactory,
                                          ISqliteDropAndRecreateTableService dropAndRecreateTableService)
    {
        _crudService = crudService;
        _mapperService = mapperService;
        _sqlServerFederationFixtureService = sqlServerFederationFixtureService;
        _ctxFactory = ctxFactory;
        _dropAndRecreateTableService = dropAndRecreateTableService;
    }

    /// <summary>
    /// SQLite has no ADD COLUMN IF NOT EXISTS, so each statement in _requiredColumns is simply run
    /// in order on one connection. A "duplicate column name" error means that column is already
    /// there and is ignored, so the method can run again on a table that has some, all or none of
    /// the columns. Any other SqliteException ends the loop and propagates, and columns added
    /// before it stay added.
    /// </summary>
    private async Task MigrateColumnsAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // Raw commands go through the context's own connection, opened here because ADO.NET
        // commands need an open connection.
        var conn = (SqliteConnection)ctx.Database.GetDbConnection();
        await conn.OpenAsync().ConfigureAwait(false);
        foreach (var ddl in _requiredColumns)
        {
            // Each statement gets its own try, so one existing column does not stop the columns
            // listed after it.
            try
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = ddl;
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (SqliteException ex) when (ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase))
            {
                // column already exists — skip
            }
        }
    }

    /// <summary>
    /// The filter on federation and season runs in SQLite; the sort runs in memory on the loaded
    /// list, so it does not depend on how the provider orders date values. For example, fixtures on
    /// 1 Mar and 8 Mar come back with 8 Mar first. No match gives an empty sequence.
    /// </summary>
    public async Task<IEnumerable<SqliteFederationFixture>> GetSqliteFederationFixturesAsync(int federationId, int calendarSeasonId)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        var list = await ctx.Set<SqliteFederationFixture>()
            .Where(f => f.AssociationFederationId == federationId && f.CalendarSeasonId == calendarSeasonId)
            .ToListAsync().ConfigureAwait(false);
        return list.OrderByDescending(ob => ob.FixtureDateTime);
    }

    /// <summary>
    /// Maps the API rows to SQLite models and returns them without writing anything locally.
    /// Clearing the SQL Server service's cache first means its stored results are not reused for
    /// this call.
    /// </summary>
    public async Task<IEnumerable<SqliteFederationFixture>> FetchFromServerAsync(int federationId, int calendarSeasonId)
    {
        _sqlServerFederationFixtureService.ClearCache();
        var apiFixtures = await _sqlServerFederationFixtureService
            .GetSqlServerFederationFixturesFromApiAsync(federationId, calendarSeasonId)
            .ConfigureAwait(false);
        return apiFixtures.Select(s => _mapperService.MapSqlToSqliteFederationFixture(s)).ToList();
    }
        
    /// <summary>
    /// Same fetch as FetchFromServerAsync, but the rows go to the CRUD service's sync together with
    /// the mapper, and the method returns what that sync returns.
    /// </summary>
    public async Task<IEnumerable<SqliteFederationFixture>> LoadSqliteFederationFixturesFromSqlServerAsync(int federationId, int calendarSeasonId)
    {
        _sqlServerFederationFixtureService.ClearCache();
        var apiFixtures = await _sqlServerFederationFixtureService
            .GetSqlServerFederationFixturesFromApiAsync(federationId, calendarSeasonId);
        return await _crudService.SyncSqliteFromSqlServerAsync<SqlServerFederationFixture, SqliteFederationFixture>(
            apiFixtures,
            s => _mapperService.MapSqlToSqliteFederationFixture(s)
        ).ConfigureAwait(false);
    }

    /// <summary>
    /// Like GetSqliteFederationFixturesAsync but across every federation in the season, newest
    /// fixture first.
    /// </summary>
    public async Task<IEnumerable<SqliteFederationFixture>> GetFederationFixturesByCalendarSeasonAsync(int calendarSeasonId)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        var list = await ctx.Set<SqliteFederationFixture>()
            .Where(f => f.CalendarSeasonId == calendarSeasonId)
            .ToListAsync().ConfigureAwait(false);
        return list.OrderByDescending(ob => ob.FixtureDateTime);
    }

    
    /// <summary>
    /// Only rows whose SyncRequired is true are matched; the sort by fixture time happens in memory
    /// after loading.
    /// </summary>
    public async Task<IEnumerable<SqliteFederationFixture>> GetFixturesSyncRequiredAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();
        var list = await ctx.Set<SqliteFederationFixture>()
            .Where(m => m.SyncRequired == true)
            .ToListAsync().ConfigureAwait(false);
        return list.OrderByDescending(ob => ob.FixtureDateTime);
    }

    /// <summary>
    /// Looks up the first row with this FederationFixtureId and returns null when there is none.
    /// </summary>
    public async Task<SqliteFederationFixture?> GetFixtureByIdAsync(int federationFixtureId)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        return await ctx.Set<SqliteFederationFixture>()
            .FirstOrDefaultAsync(f => f.FederationFixtureId == federationFixtureId)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Update marks the whole entity as modified, so every mapped column is written, and a column
    /// the table lacks makes SQLite raise "no such column". In that case the columns are added and
    /// the update is tried once more. An error on the retry, or any other error, propagates.
    /// </summary>
    public async Task UpdateAsync(SqliteFederationFixture fixture)
    {
        try
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.Set<SqliteFederationFixture>().Update(fixture);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex.GetBaseException().Message.Contains("no such column", StringComparison.OrdinalIgnoreCase))
        {
            // The original exception message is kept in the log line so the missing column can be
            // identified.
            Console.WriteLine($"[SqliteFederationFixtureService.UpdateAsync] Schema mismatch — migrating columns. {ex.Message}");
            await MigrateColumnsAsync().ConfigureAwait(false);
            // A new context is used so the retry carries no tracked state from the failed save.
            await using var ctxRetry = _ctxFactory.CreateDbContext();
            ctxRetry.Set<SqliteFederationFixture>().Update(fixture);
            await ctxRetry.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Insert follows the same retry path as UpdateAsync. It also matches "has no column named",
    /// which is how SQLite words a missing column in an INSERT.
    /// </summary>
    public async Task InsertAsync(SqliteFederationFixture fixture)
    {
        try
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.Set<SqliteFederationFixture>().Add(fixture);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex.GetBaseException().Message.Contains("no such column", StringComparison.OrdinalIgnoreCase)
                                   || ex.GetBaseException().Message.Contains("has no column named", StringComparison.OrdinalIgnoreCase))
        {
            Console.WriteLine($"[SqliteFederationFixtureService.InsertAsync] Schema mismatch — migrating. {ex.Message}");
            await MigrateColumnsAsync().ConfigureAwait(false);
            await using var ctxRetry = _ctxFactory.CreateDbContext();
            ctxRetry.Set<SqliteFederationFixture>().Add(fixture);
            await ctxRetry.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Each statement adds one column the model maps. A column added to the model must also be
    /// listed here, otherwise older databases keep failing on save. The NOT NULL columns carry
    /// DEFAULT 0 because SQLite refuses to add a NOT NULL column without a non-null default, and
    /// that default also fills the rows already in the table.
    /// </summary>
    private static readonly string[] _requiredColumns = new[]
    {
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN FederationFixtureLeagueId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN FederationFixtureLeagueName TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN SyncRequired INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN IsDelete INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN CreatedDateTime TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN LastChangeDateTime TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN GenderId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireFullname TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireFullname TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireMemberid INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireMemberid INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireAssociationMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireAssociationMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeTeamCoachMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeTeamManagerMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayTeamCoachMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayTeamManagerMemberId INTEGER;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireSignedOff INTEGER NOT NULL DEFAULT 0;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireSignOffTimestamp TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireSignOffName TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeUmpireSignOffRemark TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireSignedOff INTEGER NOT NULL DEFAULT 0;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireSignOffTimestamp TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireSignOffName TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayUmpireSignOffRemark TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeCoachSignedOff INTEGER NOT NULL DEFAULT 0;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeCoachSignOffTimestamp TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeCoachSignOffName TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN HomeCoachSignOffRemark TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayCoachSignedOff INTEGER NOT NULL DEFAULT 0;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayCoachSignOffTimestamp TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayCoachSignOffName TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN AwayCoachSignOffRemark TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN TechTableSignedOff INTEGER NOT NULL DEFAULT 0;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN TechTableSignOffTimestamp TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN TechTableSignOffName TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN TechTableSignOffRemark TEXT;",
        "ALTER TABLE SqliteFederationFixtures ADD COLUMN TechTableMemberId INTEGER;",
    };
}
