/*
 * Provides generic EF Core data access for a SQLite database. Each method asks the context factory
 * for a fresh SqliteDbContext, does its work and disposes it, so no tracked state survives between
 * calls and returned entities are detached. Add, update and delete save first and then write a
 * change-log entry through the log service. The schema helpers read table names, keys and column
 * types from the EF model and build raw SQLite DDL. RecreateAndSyncSqliteFromSqlServerAsync chains
 * them in order: drop the table, create it from the model, then replace its rows with mapped,
 * deduplicated records inside one transaction.
 */
using System.Collections.ObjectModel;
using WelvaDor.Data.Models;
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.Reflection;
using System.Text;
using System.Data.Common;
using System.Linq;

namespace WelvaDor.Data.Services.Sqlite;

/// <summary>
/// Generic over the entity type used by the basic CRUD methods; the schema and sync methods take
/// their own type parameters and can act on any entity in the model.
/// </summary>
public class SqliteCrudService<T> : ISqliteCrudService<T> where T : class
{
    /// <summary>
    /// Every method creates its own short-lived context from this factory, so no context is shared
    /// between calls.
    /// </summary>
    private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
    /// <summary>
    /// Receives one entry after each successful add, update or delete.
    /// </summary>
    private readonly ILogChangeService _logChangeService;
    public SqliteCrudService(IDbContextFactory<SqliteDbContext> ctxFactory,
        ILogChangeService logChangeService)
    {
        _ctxFactory = ctxFactory;
        _logChangeService = logChangeService;
    }

    public async Task<List<T>> GetAllAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();

        // Debugging
        string dbPath = ctx.Database.GetDbConnection().DataSource;

        // Loads the whole table with no filter or order; the list stays usable after the context
        // is disposed because ToListAsync has already run.
        return await ctx
            .Set<T>()
            .ToListAsync();
    }

    public async Task<ObservableCollection<T>> GetAllObservableAsync(int count)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // Take without OrderBy leaves the choice of rows to SQLite; a count of 0 returns an empty
        // collection.
        return new ObservableCollection<T>(await ctx.Set<T>().Take(count).ToListAsync());
    }

    public async Task<T> GetByIdAsync(object id)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // FindAsync looks up by primary key and returns null when no row matches; the single
        // argument is treated as one key value.
        return await ctx.Set<T>().FindAsync(id);
    }

    public async Task<T> GetByEmailAsync(object email)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // Same key lookup as GetByIdAsync: the value is matched against the entity's primary key,
        // not against a column chosen by name.
        return await ctx.Set<T>().FindAsync(email);
    }

    public async Task AddAsync(T entity)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        await ctx.Set<T>().AddAsync(entity);
        await ctx.SaveChangesAsync();

        // Logged only after SaveChangesAsync returns, so a failed save throws before any log entry
        // is written.
        await _logChangeService.LogChangeAsync("Add", typeof(T).Name, Environment.UserName);
    }

    public async Task UpdateAsync(T entity)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // DbSet.Update marks the whole graph as Modified, but an entity whose store-generated key
        // is still unset is marked Added, so this call can insert as well as update.
        ctx.Set<T>()
            .Update(entity);
        await ctx.SaveChangesAsync();

        await _logChangeService.LogChangeAsync("Update/Add",typeof(T).Name, Environment.UserName);
    }

    public async Task DeleteAsync(T entity)
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // Remove attaches a detached entity and marks it Deleted; if no row has its key,
        // SaveChangesAsync throws a concurrency exception and no log entry is written.
        ctx.Set<T>().Remove(entity);
        await ctx.SaveChangesAsync();

        await _logChangeService.LogChangeAsync("Delete", typeof(T).Name, Environment.UserName);
    }

    public async Task DeleteAllAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();

        // Get EF Core entity type
        var entityType = ctx.Model.FindEntityType(typeof(T));
        // The DELETE runs directly against the table, bypassing change tracking; unlike
        // DeleteAsync it writes no change-log entry.
        var tableName = entityType.GetTableName();

        // Bulk delete using raw SQL
        await ctx.Database.ExecuteSqlRawAsync($"DELETE FROM \"{tableName}\"");
    }

    public async Task EnsureDatabaseCreatedAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();
        // EnsureCreatedAsync creates the database and every model table only when the database has
        // no tables; an existing schema is left untouched.
        await ctx.Database
            .EnsureCreatedAsync();
    }

    /// <summary>
    /// Checks sqlite_master for the entity's table and creates it from the model only when it is
    /// missing; an existing table is left as it is, data included.
    /// </summary>
    public async Task DropAndRecreateTableCreatedAsync<TTable>() where TTable : class
    {
        using var ctx = _ctxFactory.CreateDbContext();

        // Get the table name from the model
        var entityType = ctx.Model.FindEntityType(typeof(TTable));
        var tableName = entityType?.GetTableName();
        if (string.IsNullOrEmpty(tableName))
            throw new InvalidOperationException($"Entity type {typeof(TTable).FullName} is not part of the model.");

        var conn = ctx.Database.GetDbConnection();
        // Opened explicitly so the existence query runs on this connection; the finally block
        // closes it even when the query throws.
        await conn.OpenAsync();

        try
        {
            // Check if table exists in the SQLite database
            using var cmd = conn.CreateCommand();
            // The table name is passed as a parameter, not spliced into the SQL text.
            cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name = @name;";
            var p = cmd.CreateParameter();
            p.ParameterName = "@name";
            p.Value = tableName;
            cmd.Parameters.Add(p);
            // SQLite returns count(*) as a 64-bit integer, hence Convert.ToInt64; 0 means the
            // table is absent.
            var count = Convert.ToInt64(await cmd.ExecuteScalarAsync());

            // CreateTableFromModelAsync opens its own context and connection, so the table is
            // created outside this connection.
            if (count <= 0)
            {
                // Ensure the table is created when it is missing
                await CreateTableFromModelAsync<TTable>();
            }
        }
        finally
        {
            await conn.CloseAsync();
        }
    }


    public async Task RecreateDatabaseFileAsync()
    {
        // Resolve SQLite file path from current context connection
        using var ctx = _ctxFactory.CreateDbContext();
        // The cast yields null for any other provider, which is rejected before the data source is
        // used as a path.
        var conn = ctx.Database.GetDbConnection() as SqliteConnection;
        if (conn == null)
            throw new InvalidOperationException("The configured provider is not SQLite.");

        var dataSource = conn.DataSource;
        if (string.IsNullOrEmpty(dataSource))
            throw new InvalidOperationException("SQLite data source is empty.");

        // Only the exact ":memory:" data source is rejected; any other value is treated as a file
        // path, with File resolving relative paths against the process's current directory.
        if (dataSource == ":memory:")
            throw new InvalidOperationException("In-memory SQLite cannot be deleted.");

        // Ensure no open connections on this context
        try { await ctx.Database.CloseConnectionAsync(); } catch { /* ignore */ }

        // Delete the physical file
        if (File.Exists(dataSource))
            File.Delete(dataSource);

        // Create a fresh context (avoid lingering handles from pooled contexts)
        using var newCtx = _ctxFactory.CreateDbContext();
        // The database is created here even when no file existed to delete, and it gets every
        // table in the model.
        await newCtx.Database.EnsureCreatedAsync();
    }

    public async Task<IEnumerable<TSqlite>> SyncSqliteFromSqlServerAsync<TSqlServer, TSqlite>(
        IEnumerable<TSqlServer> sqlServerRecords,
        Func<TSqlServer, TSqlite> mapFunc)
        where TSqlite : class
    {
        // mapFunc runs once per record here; records it maps to null are dropped before
        // deduplication.
        var sqliteEntities = sqlServerRecords
            .Select(mapFunc)
            .Where(r => r != null)
            .ToList();

        // ===== 🔹 Handle SQLite rowVersion BLOB =====
        var rowVersionProp = typeof(TSqlite).GetProperty("RowVersion");
        // RowVersion is found by name, and only a byte[] property of that name is handled.
        var hasRowVersion = rowVersionProp != null && rowVersionProp.PropertyType == typeof(byte[]);
        foreach (var entity in sqliteEntities)
        {
            if (hasRowVersion)
            {
                var val = rowVersionProp.GetValue(entity) as byte[];
                // Null or empty values get a one-byte BLOB; non-empty values are kept.
                if (val == null || val.Length == 0)
                {
                    // assign dummy non-empty BLOB so EF can insert
                    rowVersionProp.SetValue(entity, new byte[] { 0x01 });
                }
            }
        }

        using var ctx = _ctxFactory.CreateDbContext();

        var set = ctx.Set<TSqlite>();
        // Duplicate-key reports go into this set on the same context. They are saved by the same
        // SaveChangesAsync, inside the same transaction as the inserted rows.
        var errorSet = ctx.Set<SyncSqliteFromSqlServerError>();

        // Get primary key metadata from EF model
        var entityType = ctx.Model.FindEntityType(typeof(TSqlite));
        // A missing entity type and a keyless one both give null here and end in the exception
        // below.
        var pk = entityType?.FindPrimaryKey();

        // Prepare deduplicated list
        List<TSqlite> cleanEntities = new();

        if (pk != null)
        {
            if (pk.Properties.Count == 1)
            {
                // ===== 🔹 Single field primary key =====
                var propName = pk.Properties[0].Name;
                // The key is read by reflection from the CLR property, so a key held only as a
                // shadow property throws here.
                var pkProp = typeof(TSqlite).GetProperty(propName);
                if (pkProp == null)
                    throw new InvalidOperationException($"Primary key property '{propName}' not found on {typeof(TSqlite).FullName}.");

                // Groups by boxed key value, so equal ints or strings fall together. Example: keys
                // 1, 2, 2, 3 give groups 1, 2 and 3. The group for 2 is logged and both its rows
                // are dropped, leaving the rows for 1 and 3.
                var keyGroups = sqliteEntities.GroupBy(x => pkProp.GetValue(x));
                foreach (var group in keyGroups)
                {
                    // A null-key group is never reported, even with several rows; its first row is
                    // kept and the rest are discarded.
                    if (group.Key != null && group.Count() > 1)
                    {
                        // 🚨 Duplicate detected → Log to error table
                        await errorSet.AddAsync(new SyncSqliteFromSqlServerError
                        {
                            EntityType = typeof(TSqlite).Name,
                            DuplicateKey = group.Key.ToString(),
                            ErrorMessage = $"Duplicate key detected: {group.Key}",
                        });
                        continue; // Skip duplicate
                    }

                    // ✅ Keep first occurrence if no duplicates
                    var entity = group.First();
                    if (hasRowVersion)
                    {
                        var val = rowVersionProp.GetValue(entity) as byte[];
                        if (val == null || val.Length == 0)
                            rowVersionProp.SetValue(entity, new byte[] { 0x01 });
                    }
                    cleanEntities.Add(entity);
                }
            }
            else
            {
                // ===== 🔹 Composite primary key =====
                var pkProps = pk.Properties.Select(p => p.Name)
                                           .Select(n => typeof(TSqlite).GetProperty(n))
                                           .ToArray();

                if (pkProps.Any(p => p == null))
                    throw new InvalidOperationException("One or more composite PK properties not found on the CLR type.");

                // Composite keys are compared as text joined with "||". Example: (5, "A") becomes
                // "5||A". Null and empty parts give the same text, so (5, null) and (5, "") land
                // in one group.
                var keyGroups = sqliteEntities.GroupBy(x =>
                    string.Join("||", pkProps.Select(p => (p.GetValue(x) ?? "").ToString()))
                );

                foreach (var group in keyGroups)
                {
                    // Unlike the single-key branch, every group is checked, so a key whose parts
                    // are all null is reported like any other.
                    if (group.Count() > 1)
                    {
                        // 🚨 Duplicate detected → Log to error table
                        await errorSet.AddAsync(new SyncSqliteFromSqlServerError
                        {
                            EntityType = typeof(TSqlite).Name,
                            DuplicateKey = group.Key,
                            ErrorMessage = "Duplicate composite key detected: " + group.Key,
                        });
                        continue; // Skip duplicate
                    }

                    var entity = group.First();
                    if (hasRowVersion)
                    {
                        var val = rowVersionProp.GetValue(entity) as byte[];
                        if (val == null || val.Length == 0)
                            rowVersionProp.SetValue(entity, new byte[] { 0x01 });
                    }
                    cleanEntities.Add(entity);
                }
            }
        }
        else
        {
            // Keyless entities are rejected before anything is deleted, so the table keeps its
            // data.
            throw new InvalidOperationException($"No primary key defined in EF model for type {typeof(TSqlite).FullName}.");
        }

        // The delete and the insert are one transaction, so a caller replacing the same table at
        // the same time neither reads it empty nor inserts into it twice.
        using var transaction = await ctx.Database.BeginTransactionAsync();

        // ✅ Bulk delete existing data using EF
        await set.ExecuteDeleteAsync();

        // ✅ Insert *deduplicated* data
        await set.AddRangeAsync(cleanEntities);
        // Saves the inserted rows and the error rows together. ExecuteDeleteAsync already ran in
        // the same transaction, so an exception before CommitAsync also rolls back the delete when
        // the transaction is disposed.
        await ctx.SaveChangesAsync();
        await transaction.CommitAsync();

        // Queries the whole table after commit. Rows inserted above are already tracked by this
        // context, so EF returns those same instances.
        return await set.ToListAsync();
    }

    /// <summary>
    /// Builds a CREATE TABLE statement column by column from the EF model and runs it as raw SQL.
    /// IF NOT EXISTS leaves an existing table unchanged whatever its columns, so a schema change
    /// needs DropTableIfExistsAsync first.
    /// </summary>
    public async Task CreateTableFromModelAsync<TTable>() where TTable : class
    {
        using var ctx = _ctxFactory.CreateDbContext();

        // get EF SQLite entity metadata
        var entityType = ctx.Model.FindEntityType(typeof(TTable));
        if (entityType == null)
            throw new InvalidOperationException($"Entity type {typeof(TTable).FullName} is not part of the model.");

        var tableName = entityType.GetTableName();
        if (string.IsNullOrEmpty(tableName))
            throw new InvalidOperationException($"Unable to resolve table name for {typeof(TTable).FullName}.");

        // find primary key (if any)
        var pk = entityType.FindPrimaryKey();

        // Build column definitions
        var columnDefs = new List<string>();
        // GetProperties includes shadow properties, which get columns too. Their defaults can come
        // only from the model, because the reflection lookup below finds no CLR property for them.
        var props = entityType.GetProperties().ToList();

        foreach (var p in props)
        {
            // Column name: mapped column or property name
            var storeId = StoreObjectIdentifier.Table(tableName, null);
            // Falls back to the property name when no column mapping exists for this table.
            var columnName = p.GetColumnName(storeId) ?? p.Name;

            // Determine underlying CLR type and map to SQLite type
            var clrType = p.ClrType;
            var sqliteType = MapClrToSqlite<TTable>(clrType);

            var columnSb = new StringBuilder();
            columnSb.Append($"\"{columnName}\" {sqliteType}");

            // primary key handling
            bool isPk = pk != null && pk.Properties.Contains(p);
            // A single-column key is declared inline on its column, and composite keys are added
            // as a separate constraint after the loop; either way the key columns get no NOT NULL.
            if (isPk && pk.Properties.Count == 1)
            {
                // In SQLite a column declared exactly INTEGER PRIMARY KEY aliases the rowid, so
                // inserts that omit it get a value assigned; other types get a plain key.
                if (sqliteType == "INTEGER" ) // auto-increment concept
                {
                   columnSb.Append(" PRIMARY KEY");
                }
                else
                {
                   columnSb.Append( " PRIMARY KEY");
                }
            }

            // nullability
            if (!p.IsNullable && !isPk)
                columnSb.Append(" NOT NULL");

            // DEFAULT clause: use the configured default value, or the CLR initializer value
            var defaultValue = p.GetDefaultValue();
            // GetDefaultValue returns a default configured in the model; when none was configured
            // it is null, and the initializer probe below runs instead.
            if (defaultValue != null)
            {
                columnSb.Append(" DEFAULT ");
                columnSb.Append(FormatSqlLiteral<TTable>(defaultValue));
            }
            else
            {
                // For string properties initialized to empty,
                // provide an empty-string default so EF positional reader will not hit nulls
                // for older SQLite rows.
                try
                {
                    // A new instance is created for each property through the parameterless
                    // constructor. A type without one throws, and the catch turns that into no
                    // DEFAULT for the column.
                    var inst = Activator.CreateInstance(typeof(TTable));
                    var propInfo = typeof(TTable).GetProperty(p.Name);
                    if (propInfo != null)
                    {
                        var val = propInfo.GetValue(inst);
                        // Non-nullable value-type properties are never null here, so they gain a
                        // default. Example: an int property with no initializer gives "Count"
                        // INTEGER NOT NULL DEFAULT 0.
                        if (val != null)
                        {
                            // Among strings, only an empty-string initializer adds a default;
                            // non-empty string initializers add none.
                            if (val is string s && s.Length == 0)
                            {
                                columnSb.Append(" DEFAULT ''");
                            }
                            else if (val is not string)
                            {
                                columnSb.Append(" DEFAULT ");
                                columnSb.Append(FormatSqlLiteral<TTable>(val));
                            }
                            // nullable simple values (ints with null) produce NULL by default
                        }
                    }
                }
                catch
                {
                    // ignore failures creating instance/defaults - safe fallback
                }
            }

            columnDefs.Add(columnSb.ToString());
        }

        // Example: key properties OrderId and LineNo give PRIMARY KEY ("OrderId", "LineNo") as the
        // last column definition.
        if (pk != null && pk.Properties.Count > 1)
            columnDefs.Add($"PRIMARY KEY ({string.Join(", ", pk.Properties.Select(k => $"\"{k.GetColumnName(StoreObjectIdentifier.Table(tableName, null)) ?? k.Name}\""))})");

        // Compose CREATE TABLE SQL (SQLite syntax)
        var createSql = $"CREATE TABLE IF NOT EXISTS \"{tableName}\" (\n    {string.Join(",\n    ", columnDefs)}\n);";


        // Execute SQL directly on SQLite
        await ctx.Database.ExecuteSqlRawAsync(createSql);
    }

    public async Task DropTableIfExistsAsync<TTable>() where TTable : class
    {
        using var ctx = _ctxFactory.CreateDbContext();

        // Resolve entity + table name from EF model
        var entityType = ctx.Model.FindEntityType(typeof(TTable));
        if (entityType == null)
            throw new InvalidOperationException($"Entity type {typeof(TTable).FullName} is not part of the model.");

        var tableName = entityType.GetTableName();
        if (string.IsNullOrEmpty(tableName))
            throw new InvalidOperationException($"Unable to resolve table name for {typeof(TTable).FullName}.");

        // Defensive quoting to handle unusual characters
        var safeTableName = tableName.Replace("\"", "\"\"");

        var conn = ctx.Database.GetDbConnection();
        // Opened here so EF reuses this open connection for the DROP rather than opening and
        // closing its own; the finally block closes it.
        await conn.OpenAsync();

        try
        {
            // SQLite supports IF EXISTS
            await ctx.Database.ExecuteSqlRawAsync($"DROP TABLE IF EXISTS \"{safeTableName}\";");
        }
        finally
        {
            await conn.CloseAsync();
        }
    }

    // One-shot orchestration method
    // Works with List<TSqlServer> from GetOfflineData and maps to List<TSqlite> for sync
    public async Task<IEnumerable<TSqlite>> RecreateAndSyncSqliteFromSqlServerAsync<TSqlServer, TSqlite>(
        IEnumerable<TSqlServer> sqlServerRecords,
        Func<TSqlServer, TSqlite> mapFunc)
        where TSqlite : class
    {
        // The order matters. Creation uses IF NOT EXISTS, so without the drop an old table schema
        // would survive, and the sync needs the table to exist.
        try
        {
            Console.WriteLine($"=== RecreateAndSyncSqliteFromSqlServerAsync for {typeof(TSqlite).Name} ===");
            // Count() enumerates the input, which the sync enumerates again, so a lazily built
            // sequence runs twice.
            Console.WriteLine($"Input records count: {sqlServerRecords?.Count() ?? 0}");

            Console.WriteLine("Dropping table if exists...");
            await DropTableIfExistsAsync<TSqlite>();

            Console.WriteLine("Creating table from model...");
            await CreateTableFromModelAsync<TSqlite>();

            Console.WriteLine("Syncing data from SQL Server...");
            var result = await SyncSqliteFromSqlServerAsync(sqlServerRecords, mapFunc);

            Console.WriteLine($"Sync complete. Result count: {result?.Count() ?? 0}");
            return result;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ERROR in RecreateAndSyncSqliteFromSqlServerAsync: {ex.Message}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");
            if (ex.InnerException != null)
            {
                Console.WriteLine($"Inner exception: {ex.InnerException.Message}");
            }
            // throw; rethrows the original exception with its stack after it has been written to
            // the console.
            throw;
        }
    }

    // ---------- Helpers ----------
    internal static string MapClrToSqlite<TTable>(Type clrType) where TTable : class
    {
        // treat Nullable<T> as T
        var t = Nullable.GetUnderlyingType(clrType) ?? clrType;
        // Enums map by their underlying type, so an int-backed enum becomes INTEGER; Nullable<T>
        // was unwrapped first, so int? is INTEGER too.
        if (t.IsEnum) t = Enum.GetUnderlyingType(t);

        // Types not listed, such as uint, ulong, char, Guid or DateTimeOffset, fall through to
        // TEXT.
        if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte))
            return "INTEGER";
        if (t == typeof(bool))
            return "INTEGER"; // SQLite uses 0/1
        if (t == typeof(DateTime))
            return "TEXT";    // store ISO8601 / or epoch; adjust if you have custom conversion
        if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
            return "REAL";
        if (t == typeof(byte[]))
            return "BLOB";

        // default to TEXT for string, char, Guid or unknown types
        return "TEXT";
    }

    public async Task<string> GetDatabasePathAsync()
    {
        using var ctx = _ctxFactory.CreateDbContext();
        var conn = ctx.Database.GetDbConnection() as SqliteConnection;
        if (conn == null)
            throw new InvalidOperationException("The configured provider is not SQLite.");
        // Returns the raw DataSource from the connection string, which may be relative or
        // ":memory:".
        return conn.DataSource;
    }


    /// <summary>
    /// Turns a value into SQL literal text for the DEFAULT clauses built in
    /// CreateTableFromModelAsync.
    /// </summary>
    internal static string FormatSqlLiteral<TTable>(object? value) where TTable : class
    {
        if (value == null)
            return "NULL";

        if (value is string s)
            return $"'{s.Replace("'", "''")}'"; // escape single quotes

        if (value is bool b)
            return b ? "1" : "0";

        if (value is DateTime dt)
            return $"'{dt.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)}'";

        if (value is Guid g)
            return $"'{g}'";

        // fallback to plain string representation
        return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
    }
}
