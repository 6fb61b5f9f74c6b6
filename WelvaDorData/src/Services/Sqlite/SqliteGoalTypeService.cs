/*
 * Keeps a local SQLite copy of goal types. LoadSqliteGoalTypesFromSqlServerAsync fetches goal
 * types from the server service and passes them to the generic CRUD sync, with a mapper that turns
 * each server record into a local one. GetSqliteGoalTypesAsync reads the local table, but first
 * runs MigrateColumnsAsync. That step executes each statement in a static list and ignores
 * duplicate-column errors, so it can run before every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.Sqlite;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteGoalTypeService : ISqliteGoalTypeService
    {
        private readonly SqliteCrudService<SqliteGoalType> _crudService;
        private readonly ISqlServerGoalTypeService _sqlServerGoalTypeService;
        private readonly MapperService _mapperService;
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;

        public SqliteGoalTypeService(
            SqliteCrudService<SqliteGoalType> crudService,
            ISqlServerGoalTypeService sqlServerGoalTypeService,
            MapperService mapperService,
            IDbContextFactory<SqliteDbContext> ctxFactory,
            ISqliteDropAndRecreateTableService dropAndRecreateTableService)
        {
            _crudService = crudService;
            _mapperService = mapperService;
            _sqlServerGoalTypeService = sqlServerGoalTypeService;
            _ctxFactory = ctxFactory;
            _dropAndRecreateTableService = dropAndRecreateTableService;
        }

        /// <summary>
        /// Each entry is run verbatim as SQL, in array order, before every GetSqliteGoalTypesAsync
        /// read, so an entry must be harmless to repeat; only the duplicate-column error is
        /// tolerated.
        /// </summary>
        static readonly string[] _requiredColumns = Array.Empty<string>();

        async Task MigrateColumnsAsync()
        {
            using var ctx = _ctxFactory.CreateDbContext();
            // The cast assumes the context uses the SQLite provider; any other provider would
            // throw InvalidCastException here.
            var conn = (SqliteConnection)ctx.Database.GetDbConnection();
            await conn.OpenAsync().ConfigureAwait(false);

            foreach (string alter in _requiredColumns)
            {
                try
                {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = alter;
                    await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
                catch (SqliteException ex) when (ex.Message.Contains("duplicate column name", StringComparison.OrdinalIgnoreCase))
                {
                    // Column already exists – safe to ignore
                }
            }
        }

        public async Task<IEnumerable<SqliteGoalType>> LoadSqliteGoalTypesFromSqlServerAsync()
        {
            var sqlServerDatas = await _sqlServerGoalTypeService.GetSqlServerGoalTypesFromApiAsync();

            var result = await _crudService
                .SyncSqliteFromSqlServerAsync(
                    sqlServerDatas,
                    s => _mapperService.MapSqlToSqliteGoalType(s)
                )
                .ConfigureAwait(false);

            return result;
        }

        public async Task<IEnumerable<SqliteGoalType>> GetSqliteGoalTypesAsync()
        {
            List<SqliteGoalType> all;
            using var ctx = _ctxFactory.CreateDbContext();
            // The migration runs before the query so that any column it adds exists by the time EF
            // selects the mapped columns.
            await MigrateColumnsAsync().ConfigureAwait(false);
            all = await ctx.SqliteGoalTypes
                .ToListAsync()
                .ConfigureAwait(false);
            return all;
        }
    }
}
