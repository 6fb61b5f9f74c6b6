/*
 * Manages the local SQLite Associations table. It creates the table when absent, reads or deletes
 * all rows, and refills the table from the server API. The load path creates the table before
 * fetching, so a sync can run on a new database.
 */
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using Microsoft.EntityFrameworkCore;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.SqlServer;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteAssociationService
    {
        public SqliteAssociationService(SqliteDbContext dbContext, SqlServerAssociationService sqlServerAssociationService, SqliteCrudService<SqliteAssociation> crudService, MapperService mapperService)
        {
            _dbContext = dbContext;
            _sqlServerAssociationService = sqlServerAssociationService;
            _crudService = crudService;
            _mapperService = mapperService;
        }

        public async Task EnsureSqliteAssociationTableAsync()
        {
            // IF NOT EXISTS leaves an existing table as it is. Edits to these columns only take
            // effect where the table is created fresh.
            string ensureTableSql = @"
                 CREATE TABLE IF NOT EXISTS Associations (
                    AssociationId INTEGER NOT NULL,
                    Name TEXT NOT NULL,
                    Description TEXT NOT NULL
                );";
            await _dbContext.Database.ExecuteSqlRawAsync(ensureTableSql);
        }

        public async Task<List<SqliteAssociation>> GetSqliteAssociationsAsync()
        {
            return await _crudService.GetAllAsync();
        }

        public async Task DeleteAllAssociationsAsync()
        {
            await _crudService.DeleteAllAsync();
        }

        public async Task<IEnumerable<SqliteAssociation>> LoadSqliteAssociationsFromSqlServerAsync()
        {
            // The table must exist before the CRUD service writes into it, so this step comes
            // ahead of the API fetch.
            await EnsureSqliteAssociationTableAsync().ConfigureAwait(false);
            var associations = await _sqlServerAssociationService.GetSqlServerAssociationsFromApiAsync().ConfigureAwait(false);
            // Each server association is converted by the mapper, and the CRUD service returns the
            // synced local rows.
            return await _crudService.SyncSqliteFromSqlServerAsync(associations, s => _mapperService.MapSqlToSqliteAssociation(s)).ConfigureAwait(false);
        }

        private readonly SqliteDbContext _dbContext;
        private readonly SqlServerAssociationService _sqlServerAssociationService;
        private readonly SqliteCrudService<SqliteAssociation> _crudService;
        private readonly MapperService _mapperService;
    }
}
