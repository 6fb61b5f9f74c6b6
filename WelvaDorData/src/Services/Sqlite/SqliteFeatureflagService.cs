/*
 * Serves feature flags from the local SQLite store and refreshes that store from SQL Server. Each
 * read opens its own context from the factory. A refresh fetches the flags through the SQL Server
 * service's API call. It maps each flag with MapperService and passes both to the CRUD service's
 * sync routine, returning whatever that routine yields.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteFeatureflagService : ISqliteFeatureflagService
    {
        private readonly SqliteCrudService<SqliteFeatureflag> _crudService;
        private readonly ISqlServerFeatureflagService _sqlServerFeatureflagService;
        private readonly MapperService _mapperService;
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;

        public SqliteFeatureflagService(
            SqliteCrudService<SqliteFeatureflag> crudService,
            ISqlServerFeatureflagService sqlServerFeatureflagService,
            MapperService mapperService,
            IDbContextFactory<SqliteDbContext> ctxFactory,
            ISqliteDropAndRecreateTableService dropAndRecreateTableService)
        {
            _crudService = crudService;
            _sqlServerFeatureflagService = sqlServerFeatureflagService;
            _mapperService = mapperService;
            _ctxFactory = ctxFactory;
            _dropAndRecreateTableService = dropAndRecreateTableService;

        }
        public async Task<IEnumerable<SqliteFeatureflag>> GetSqliteFeatureflagsAsync()
        {
            // The context is disposed when the method returns, so the query is materialized into a
            // list before it goes out of scope.
            await using var ctx = _ctxFactory.CreateDbContext();
            return await ctx.Set<SqliteFeatureflag>().ToListAsync().ConfigureAwait(false);

        }

        public async Task<IEnumerable<SqliteFeatureflag>> LoadSqliteFeatureflagsFromSqlServerAsync()
        {
            var sqlServerFeatureflags = await _sqlServerFeatureflagService.GetSqlServerFeatureflagsFromApiAsync().ConfigureAwait(false);

            // The lambda converts one server flag to its SQLite form; the CRUD service decides how
            // the converted rows are written.
            var sqliteFeatureflags= await _crudService.SyncSqliteFromSqlServerAsync(
                                sqlServerFeatureflags,
                                s => _mapperService.MapSqlToSqliteFeatureflag(s)).ConfigureAwait(false);

            return sqliteFeatureflags;
        }
    }
}
