/*
 * Refreshes the local card offence table from SQL Server API data through the CRUD service's sync
 * with an instance MapperService mapping, and reads all local offences. A column migration routine
 * runs each statement in _requiredColumns on its own connection from the context factory. It
 * treats a duplicate-column error as a change that is already applied.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteCardOffenceService : ISqliteCardOffenceService
    {
        private readonly SqliteCrudService<SqliteCardOffence> _crudService;
        private readonly ISqlServerCardOffenceService _sqlServerCardOffenceService;
        private readonly MapperService _mapperService;
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;

        public SqliteCardOffenceService(
            SqliteCrudService<SqliteCardOffence> crudService,
            ISqlServerCardOffenceService sqlServerCardOffenceService,
            MapperService mapperService,
            IDbContextFactory<SqliteDbContext> ctxFactory,
            ISqliteDropAndRecreateTableService dropAndRecreateTableService)

        {
            _crudService = crudService;
            _mapperService = mapperService;
            _sqlServerCardOffenceService = sqlServerCardOffenceService;
            _ctxFactory = ctxFactory;
            _dropAndRecreateTableService = dropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteCardOffence>?> LoadSqliteCardOffencesFromSqlServerAsync()
        {
            var sqlCardOffences = await _sqlServerCardOffenceService.GetSqlServerCardOffencesFromApiAsync();

            return await _crudService.SyncSqliteFromSqlServerAsync(sqlCardOffences,
                s => _mapperService.MapSqlToSqliteCardOffence(s))
                .ConfigureAwait(false);
        }

        public async Task<IEnumerable<SqliteCardOffence>> GetSqliteCardOffencesAsync()
            => await _crudService.GetAllAsync().ConfigureAwait(false);

        /// <summary>
        /// Each entry is a complete SQL statement that MigrateColumnsAsync executes as written.
        /// </summary>
        private static readonly string[] _requiredColumns =
        [ ];

        private async Task MigrateColumnsAsync()
        {
            // A fresh context from the factory, disposed when the method ends. The cast on the
            // next line assumes its connection is a SQLite connection.
            using var ctx = _ctxFactory.CreateDbContext();
            var conn = (SqliteConnection)ctx.Database.GetDbConnection();

            // Commands built from the raw connection need it open before they execute.
            await conn.OpenAsync().ConfigureAwait(false);

            foreach (var sql in _requiredColumns)
            {
                // Only a SqliteException whose message contains "duplicate column name", in any
                // letter case, is swallowed, so re-running a statement that adds an existing
                // column does no harm. Any other error stops the loop, and the statements before
                // it stay applied.
                try
                {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
                catch (SqliteException ex)
                    when (ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase))
                {
                    // already migrated—ignore
                }
            }
        }
    }
}
