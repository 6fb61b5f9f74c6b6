/*
 * Keeps a local SQLite copy of user accounts, filled from the server API, and stores a password
 * hash and a role string for each user. The constructor starts adding those two columns to an
 * existing table. The email lookup and the credential save each retry once, after re-running that
 * column step, when a query fails on a missing column. Every query uses a fresh context from the
 * factory.
 */
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteAspNetUserService : ISqliteAspNetUserService
{
    private readonly SqliteCrudService<SqliteAspNetUser> _crudService;
    private readonly ISqlServerAspNetUserService _sqlServerAspNetUserService;
    private readonly MapperService _mapperService;
    private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
    private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;

    public SqliteAspNetUserService(
        SqliteCrudService<SqliteAspNetUser> crudService,
        ISqlServerAspNetUserService sqlServerAspNetUserService,
        MapperService mapperService,
        IDbContextFactory<SqliteDbContext> ctxFactory,
        ISqliteDropAndRecreateTableService dropAndRecreateTableService)
    {
        _crudService = crudService;
        _mapperService = mapperService;
        _sqlServerAspNetUserService = sqlServerAspNetUserService;
        _ctxFactory = ctxFactory;
        _dropAndRecreateTableService = dropAndRecreateTableService;
        // Starts adding the credential columns. The task is not awaited, so the constructor
        // returns before the statements finish, and the retry loops below cover a query that runs
        // first.
        MigrateColumnsAsync();
    }

    public async Task<IEnumerable<SqliteAspNetUser>> GetSqliteAspNetUsersAsync()
    {
        return await _crudService.GetAllAsync();
    }

    /// <summary>
    /// SQLite has no ADD COLUMN IF NOT EXISTS. Once a column exists, its statement fails with a
    /// duplicate column name error, and that error is ignored below.
    /// </summary>
    private static readonly string[] _requiredColumns = new[]
    {
        "ALTER TABLE SqliteAspNetUser ADD COLUMN PasswordHash TEXT;",
        "ALTER TABLE SqliteAspNetUser ADD COLUMN CachedRoles TEXT;",
    };

    private async Task MigrateColumnsAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();
        var conn = (SqliteConnection)ctx.Database.GetDbConnection();
        await conn.OpenAsync().ConfigureAwait(false);
        // Each statement runs in its own command, so an existing PasswordHash column does not stop
        // CachedRoles from being added.
        foreach (var ddl in _requiredColumns)
        {
            try
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = ddl;
                await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
            }
            catch (SqliteException ex) when (ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase))
            {
            }
        }
    }

    public async Task<IEnumerable<SqliteAspNetUser>> LoadSqliteAspNetUsersFromSqlServerAsync()
    {
        // Pulls users from the API, maps each one with the static mapper, and lets the CRUD
        // service reconcile the local table.
        var sqlUsers = await _sqlServerAspNetUserService.GetSqlServerAspNetUsersFromApiAsync();
        return await _crudService.SyncSqliteFromSqlServerAsync(
            sqlUsers,
            s => MapperService.MapSqlToSqliteAspNetUser(s)).ConfigureAwait(false);
    }

    public async Task<SqliteAspNetUser?> GetByEmailFromLocalAsync(string email)
    {
        // Both sides are upper-cased so the match ignores case. The input " Ab " becomes "AB" and
        // matches a stored "ab".
        var normalizedEmail = email.Trim().ToUpperInvariant();
        // Attempt 0 may catch a missing-column error, run the column step and loop again. On
        // attempt 1 the filter is false, so a second failure propagates to the caller.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            try
            {
                using var ctx = _ctxFactory.CreateDbContext();
                return await ctx.Set<SqliteAspNetUser>()
                    .FirstOrDefaultAsync(u => u.MemberEmail != null &&
                                              u.MemberEmail.ToUpper() == normalizedEmail)
                                .ConfigureAwait(false);
            }
            catch (Exception ex) when (attempt == 0 &&
                ex.Message.Contains("no such column", StringComparison.OrdinalIgnoreCase))
            {
                // Re-open the connection and retry once after a brief schema catch-up.
                await MigrateColumnsAsync().ConfigureAwait(false);
            }
        }
        // The loop leaves only by a return or an exception, so this line exists to satisfy the
        // compiler.
        return null;
    }

    /// <summary>Persists the credential hash and role snapshot.</summary>
    public async Task SaveOfflineCredentialsAsync(string email, string passwordHash, string roles)
    {
        // Uses the same email normalization and the same single retry as the email lookup.
        var normalizedEmail = email.Trim().ToUpperInvariant();
        for (var attempt = 0; attempt < 2; attempt++)
        {
            try
            {
                using var ctx = _ctxFactory.CreateDbContext();
                var entity = await ctx.Set<SqliteAspNetUser>()
                    .FirstOrDefaultAsync(u => u.MemberEmail != null &&
                                              u.MemberEmail.ToUpper() == normalizedEmail).ConfigureAwait(false);
                // If there is no local row for the email, nothing is stored and no error is
                // raised.
                if (entity == null) return;
                entity.PasswordHash = passwordHash;
                entity.CachedRoles = roles;
                // The entity was loaded by this context and is tracked, so the two assignments are
                // written as an update.
                await ctx.SaveChangesAsync().ConfigureAwait(false);
                return;
            }
            catch (Exception ex) when (attempt == 0 &&
                ex.Message.Contains("no such column", StringComparison.OrdinalIgnoreCase))
            {
                await MigrateColumnsAsync().ConfigureAwait(false);
            }
        }
    }
}
