/*
 * Manages the local SQLite AssociationFederations table: it creates the table when absent, reads
 * or deletes all rows, and refills the table from the server API. The load path creates the table
 * first, then fetches from the API, then hands the server rows and a mapper to the CRUD service to
 * reconcile.
 */
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using Microsoft.EntityFrameworkCore;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.SqlServer;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteAssociationFederationService
    {
        public SqliteAssociationFederationService(SqliteDbContext dbContext, SqlServerAssociationFederationService sqlServerAssociationFederationService, SqliteCrudService<SqliteAssociationFederation> crudService, MapperService mapperService)
        {
            _dbContext = dbContext;
            _sqlServerAssociationFederationService = sqlServerAssociationFederationService;
            _crudService = crudService;
            _mapperService = mapperService;
        }

        public async Task EnsureSqliteAssociationFederationTableAsync()
        {
            // IF NOT EXISTS leaves an existing table untouched. Changing these columns here has no
            // effect on a database that already has the table.
            string ensureTableSql = @"
                 CREATE TABLE IF NOT EXISTS AssociationFederations (
                    AssociationFederationId INTEGER NOT NULL,   
                    AssociationId INTEGER NOT NULL,
                    Name TEXT NOT NULL,
                    Description TEXT NOT NULL
                );";
            await _dbContext.Database.ExecuteSqlRawAsync(ensureTableSql);
        }

        public async Task<List<SqliteAssociationFederation>> GetSqliteAssociationFederationsAsync()
        {
            return await _crudService.GetAllAsync();
        }

        public async Task DeleteAllAssociationFederationsAsync()
        {
            await _crudService.DeleteAllAsync();
        }

        public async Task<IEnumerable<SqliteAssociationFederation>> LoadSqliteAssociationFederationsFromSqlServerAsync()
        {
            // Creating the table first lets the sync run on a fresh database where the table does
            // not exist yet.
            await EnsureSqliteAssociationFederationTableAsync().ConfigureAwait(false);
            var federations = await _sqlServerAssociationFederationService.GetSqlServerAssociationFederationsFromApiAsync().ConfigureAwait(false);
            // Each server row is turned into its SQLite form by
            // MapSqlToSqliteAssociationFederation as it is passed to the CRUD service.
            return await _crudService.SyncSqliteFromSqlServerAsync(federations, s => _mapperService.MapSqlToSqliteAssociationFederation(s)).ConfigureAwait(false);
        }

        private readonly SqliteDbContext _dbContext;
        private readonly SqlServerAssociationFederationService _sqlServerAssociationFederationService;
        private readonly SqliteCrudService<SqliteAssociationFederation> _crudService;
        private readonly MapperService _mapperService;
    }
}
