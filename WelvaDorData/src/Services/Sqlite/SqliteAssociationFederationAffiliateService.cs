/*
 * Copies association-federation-affiliate rows fetched from the server API into the local SQLite
 * table, and reads them back. The CRUD service does the reconciling, and the mapper turns each
 * server row into its SQLite form. No table-creation step runs before the sync in this service.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteAssociationFederationAffiliateService : ISqliteAssociationFederationAffiliateService
    {
        public SqliteAssociationFederationAffiliateService(SqliteDbContext dbContext, SqlServerAssociationFederationAffiliateService sqlServerAssociationFederationAffiliateService, SqliteCrudService<SqliteAssociationFederationAffiliate> crudService, MapperService mapperService)
        {
            _dbContext = dbContext;
            _sqlServerAssociationFederationAffiliateService = sqlServerAssociationFederationAffiliateService;
            _crudService = crudService;
            _mapperService = mapperService;
        }

        public async Task<IEnumerable<SqliteAssociationFederationAffiliate>> LoadSqliteAssociationFederationAffiliatesFromSqlServerAsync()
        {
            // The API fetch finishes before the sync starts, so the local table is reconciled
            // against one complete server list.
            var associationFederationAffiliates = await _sqlServerAssociationFederationAffiliateService.GetSqlServerAssociationFederationAffiliatesFromApiAsync().ConfigureAwait(false);
            return await _crudService.SyncSqliteFromSqlServerAsync(associationFederationAffiliates, s => _mapperService.MapSqlToSqliteAssociationFederationAffiliate(s)).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads only the local table through the CRUD service, so it returns what the last sync
        /// stored and does not call the API.
        /// </summary>
        public async Task<IEnumerable<SqliteAssociationFederationAffiliate>> GetSqliteAssociationFederationAffiliatesAsync()
        {
            return await _crudService.GetAllAsync();
        }

        private readonly SqliteDbContext _dbContext;
        private readonly SqlServerAssociationFederationAffiliateService _sqlServerAssociationFederationAffiliateService;
        private readonly SqliteCrudService<SqliteAssociationFederationAffiliate> _crudService;
        private readonly MapperService _mapperService;
    }
}
