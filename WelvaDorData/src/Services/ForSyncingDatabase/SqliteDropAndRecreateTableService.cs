using WelvaDor.Data.Context;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.ForSyncingDatabase
{
    public class SqliteDropAndRecreateTableService : ISqliteDropAndRecreateTableService
    {
        private readonly IDbContextFactory<SqliteDbContext> _dbContextFactory;
        public SqliteDropAndRecreateTableService(IDbContextFactory<SqliteDbContext> dbContextFactory)
        {
            _dbContextFactory = dbContextFactory;
        }

        /// <summary>
        /// Leaves an existing table untouched, even if its columns no longer match the model.
        /// </summary>
        public async Task CreateTableAsync<T>() where T : class, new()
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);
            await db.Database.ExecuteSqlRawAsync(
                $"CREATE TABLE IF NOT EXISTS [{GetTableName<T>(db)}] " +
                $"({BuildColumnDefinitions<T>(db)})"
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes all rows of the table; the schema is rebuilt from the current EF model.
        /// </summary>
        public async Task DropAndRecreateTableAsync<T>() where T : class, new()
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync().ConfigureAwait(false);

            var tableName = GetTableName<T>(db);

            await db.Database.ExecuteSqlRawAsync(
                $"DROP TABLE IF EXISTS [{tableName}]"
            ).ConfigureAwait(false);

            await db.Database.ExecuteSqlRawAsync(
                $"CREATE TABLE IF NOT EXISTS [{tableName}] " +
                $"({BuildColumnDefinitions<T>(db)})"
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolves the table name for <typeparamref name="T"/> from the DbContext model,
        /// falling back to the CLR type name if not explicitly configured.
        /// </summary>
        private static string GetTableName<T>(SqliteDbContext db) where T : class =>
            db.Model.FindEntityType(typeof(T))?.GetTableName() ?? typeof(T).Name;

        /// <summary>
        /// Builds the column-definition fragment for a CREATE TABLE statement by
        /// inspecting the EF Core model: column names, SQL types, primary keys,
        /// and nullability are all taken from the DbContext configuration.
        /// </summary>
        private static string BuildColumnDefinitions<T>(SqliteDbContext db) where T : class
        {
            // Unlike GetTableName, this throws for types not in the model, so both public methods
            // fail for unmapped types.
            var entityType = db.Model.FindEntityType(typeof(T))
                ?? throw new InvalidOperationException($"Entity type {typeof(T).Name} not found in DbContext model.");

            var pk = entityType.FindPrimaryKey();
            var pkProperties = pk?.Properties ?? Array.Empty<Microsoft.EntityFrameworkCore.Metadata.IProperty>();
            // SQLite allows an inline PRIMARY KEY on one column only, so multi-column keys are
            // emitted as a table constraint at the end.
            var isCompositeKey = pkProperties.Count > 1;

            var columns = new List<string>();

            foreach (var property in entityType.GetProperties())
            {
                var columnName = property.GetColumnName();
                var columnType = property.GetColumnType(); // e.g. "INTEGER", "TEXT", "REAL"
                var isPrimaryKeyPart = pkProperties.Contains(property);
                var isNullable = property.IsNullable;
                var defaultSql = property.GetDefaultValueSql();

                // Build the column fragment: [Column] TYPE [PRIMARY KEY|NOT NULL] [DEFAULT sql]
                var fragment = $"[{columnName}] {columnType}";

                // Key columns get no NOT NULL here; for a single INTEGER key SQLite makes the
                // column the rowid alias.
                if (isPrimaryKeyPart && !isCompositeKey)
                    fragment += " PRIMARY KEY";          // inline PK for single-column keys
                else if (!isPrimaryKeyPart && !isNullable)
                    fragment += " NOT NULL";

                // The default SQL is inserted verbatim, so it must already be valid SQLite syntax.
                if (defaultSql is not null)
                    fragment += $" DEFAULT {defaultSql}";

                columns.Add(fragment);
            }

            // For composite primary keys SQLite requires a table-level constraint:
            if (isCompositeKey)
            {
                // Key columns follow the key's property order, e.g. "[MemberId], [SeasonId]".
                var pkColumnNames = string.Join(", ", pkProperties.Select(p => $"[{p.GetColumnName()}]"));
                columns.Add($"PRIMARY KEY ({pkColumnNames})");
            }

            return string.Join(", ", columns);
        }
    }
}
