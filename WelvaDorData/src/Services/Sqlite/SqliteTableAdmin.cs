/*
 * Generates and runs raw SQLite DDL from EF Core model metadata. For an entity type T it reads the
 * table name, primary key and properties from the context's model and maps each CLR type to a
 * SQLite type. It then executes CREATE TABLE IF NOT EXISTS or DROP TABLE IF EXISTS through
 * ExecuteSqlRawAsync. RecreateTableAsync drops before creating, which leaves an empty table built
 * from the current model. A T that is not mapped in the context raises InvalidOperationException,
 * and the create methods wrap every error in a new InvalidOperationException carrying the original
 * exception text.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite;

/// <summary>
/// Service for managing SQLite table operations
/// </summary>
public sealed class SqliteTableAdmin : ISqliteTableAdmin
{
    /// <summary>
    /// The model supplies the metadata, and the same context's connection runs the DDL.
    /// </summary>
    private readonly SqliteDbContext _db;

    public SqliteTableAdmin(SqliteDbContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Recreate a table (drop if exists, then create)
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    public async Task RecreateTableAsync<T>()
    {
        // Dropping must come first: the CREATE below uses IF NOT EXISTS, so it would otherwise
        // leave the old table, its rows and its old schema in place.
        await DropTableAsync<T>().ConfigureAwait(false);
        await CreateTableAsync<T>().ConfigureAwait(false);
    }

    /// <summary>
    /// Create a new table
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    public async Task CreateTableAsync<T>()
    {
        var type = typeof(T);
        var entity = _db.Model.FindEntityType(type);
        // The name is read before the try so the catch can include it in its message; it may be
        // null there.
        var tableName = entity?.GetTableName();

        try
        {
            // Because this is thrown inside the try, the catch below wraps it again.
            if (entity == null || string.IsNullOrEmpty(tableName))
                throw new InvalidOperationException($"Could not determine table name for type {type.Name}.");

            // With no primary key the list is empty, so no column gets a key constraint.
            var keyColumns = entity.FindPrimaryKey()?.Properties.Select(k => k.GetColumnName()).ToList() ?? new List<string>();
            // A composite key becomes a table-level constraint; for key columns A and B it yields
            // "PRIMARY KEY ([A], [B])". A single-column key is placed inline instead.
            var keyConstraint = keyColumns.Count > 1 ? new[] { "PRIMARY KEY (" + string.Join(", ", keyColumns.Select(c => "[" + c + "]")) + ")" } : Array.Empty<string>();
            var columnDefinitions = entity.GetProperties().Select(p =>
            {
                var columnName = p.GetColumnName();
                // Nullable types are unwrapped and enums reduced to their underlying type. An
                // int-backed enum maps to INTEGER, but a byte-backed one falls through to TEXT,
                // because only int and long reach INTEGER.
                var clrType = Nullable.GetUnderlyingType(p.ClrType) ?? p.ClrType;
                if (clrType.IsEnum) clrType = Enum.GetUnderlyingType(clrType);
                var isPrimaryKey = p.IsPrimaryKey();
                var isNullable = p.IsColumnNullable();

                // SQLite type mapping
                string sqliteType;
                // Only a byte[] named exactly RowVersion gets BLOB; any other byte[] falls to the
                // TEXT default.
                if (columnName == "RowVersion" && clrType == typeof(byte[]))
                {
                    // Treat RowVersion as timestamp (store as blob)
                    sqliteType = "BLOB";
                }
                else
                {
                    // Bool is stored as 0 or 1 and decimal as REAL, which can lose
                    // precision.
                    sqliteType = clrType == typeof(int) ? "INTEGER" :
                                 clrType == typeof(long) ? "INTEGER" :
                                 clrType == typeof(string) ? "TEXT" :
                                 clrType == typeof(bool) ? "INTEGER" :
                                 clrType == typeof(DateTime) ? "TEXT" :
                                 clrType == typeof(double) ? "REAL" :
                                 clrType == typeof(float) ? "REAL" :
                                 clrType == typeof(decimal) ? "REAL" :
                                 "TEXT";
                }

                // A single int key yields "[Id] INTEGER PRIMARY KEY", which SQLite treats as an
                // alias of the rowid.
                var pk = isPrimaryKey && keyColumns.Count == 1 ? "PRIMARY KEY" : "";
                // Key columns never get NOT NULL here, and nullable columns get no constraint.
                var nullConstraint = (!isNullable && !isPrimaryKey) ? "NOT NULL" : "";

                // Trim drops the trailing spaces left by empty parts; for example, a nullable
                // string Name gives "[Name] TEXT".
                return $"[{columnName}] {sqliteType} {pk} {nullConstraint}".Trim();
            });

            // Only columns and the primary key are emitted; indexes and foreign keys from the model
            // are not created.
            var columnsSql = string.Join(",\n    ", columnDefinitions.Concat(keyConstraint));

            // Because of IF NOT EXISTS, an existing table is left unchanged even if its schema
            // differs from the model.
            var createSql = $@"
CREATE TABLE IF NOT EXISTS [{tableName}] (
    {columnsSql}
);";

            await _db.Database.ExecuteSqlRawAsync(createSql).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The new exception carries the original only as text in its message, not as
            // InnerException.
            throw new InvalidOperationException($"There was an error creating {tableName} {ex}");
        }
    }

    /// <summary>
    /// Drop a table
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    public async Task DropTableAsync<T>()
    {
        var type = typeof(T);
        // There is no try here, so this error and any SQL error reach the caller unwrapped.
        var tableName = _db.Model.FindEntityType(type)?.GetTableName();
        if (string.IsNullOrEmpty(tableName))
            throw new InvalidOperationException($"Could not determine table name for type {type.Name}.");

        var dropSql = $"DROP TABLE IF EXISTS [{tableName}];";

        await _db.Database.ExecuteSqlRawAsync(dropSql).ConfigureAwait(false);
    }

    /// <summary>
    /// Create table if it doesn't exist
    /// </summary>
    /// <typeparam name="T">Entity type</typeparam>
    public async Task CreateTableIfNotExistsAsync<T>()
    {
        // The DDL is built the same way as in CreateTableAsync, with a sqlite_master check first.
        var type = typeof(T);
        var entity = _db.Model.FindEntityType(type);
        var tableName = entity?.GetTableName();

        try
        {
            if (entity == null || string.IsNullOrEmpty(tableName))
                throw new InvalidOperationException($"Could not determine table name for type {type.Name}.");

            // Check if table exists
            var existsCheck = await _db.Database.ExecuteSqlRawAsync(
                "SELECT name FROM sqlite_master WHERE type='table' AND name={0};", tableName);

            // A positive result ends the method with no DDL. Otherwise the CREATE below still uses
            // IF NOT EXISTS.
            if (existsCheck > 0)
                return; // Table already exists

            // The key handling matches CreateTableAsync: an empty list for no key, and a
            // table-level constraint for more than one column.
            var keyColumns = entity.FindPrimaryKey()?.Properties.Select(k => k.GetColumnName()).ToList() ?? new List<string>();
            var keyConstraint = keyColumns.Count > 1 ? new[] { "PRIMARY KEY (" + string.Join(", ", keyColumns.Select(c => "[" + c + "]")) + ")" } : Array.Empty<string>();
            var columnDefinitions = entity.GetProperties().Select(p =>
            {
                var columnName = p.GetColumnName();
                var clrType = Nullable.GetUnderlyingType(p.ClrType) ?? p.ClrType;
                if (clrType.IsEnum) clrType = Enum.GetUnderlyingType(clrType);
                var isPrimaryKey = p.IsPrimaryKey();
                var isNullable = p.IsColumnNullable();

                // SQLite type mapping
                string sqliteType;
                if (columnName == "RowVersion" && clrType == typeof(byte[]))
                {
                    // Treat RowVersion as timestamp (store as blob)
                    sqliteType = "BLOB";
                }
                else
                {
                    // As in CreateTableAsync, bool is stored as INTEGER 0 or 1 and decimal as
                    // REAL, which can lose precision.
                    sqliteType = clrType == typeof(int) ? "INTEGER" :
                                 clrType == typeof(long) ? "INTEGER" :
                                 clrType == typeof(string) ? "TEXT" :
                                 clrType == typeof(bool) ? "INTEGER" :
                                 clrType == typeof(DateTime) ? "TEXT" :
                                 clrType == typeof(double) ? "REAL" :
                                 clrType == typeof(float) ? "REAL" :
                                 clrType == typeof(decimal) ? "REAL" :
                                 "TEXT";
                }

                var pk = isPrimaryKey && keyColumns.Count == 1 ? "PRIMARY KEY" : "";
                var nullConstraint = (!isNullable && !isPrimaryKey) ? "NOT NULL" : "";

                return $"[{columnName}] {sqliteType} {pk} {nullConstraint}".Trim();
            });

            // The columns and the composite-key constraint are joined inline, one per line.
            var createSql = $@"
CREATE TABLE IF NOT EXISTS [{tableName}] (
    {string.Join(",\n    ", columnDefinitions.Concat(keyConstraint))}
);";

            await _db.Database.ExecuteSqlRawAsync(createSql).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Every failure, including an unmapped type, is rethrown as one
            // InvalidOperationException whose message holds the table name and the full original
            // exception text.
            throw new InvalidOperationException($"There was an error creating {tableName} {ex}");
        }
    }
}
