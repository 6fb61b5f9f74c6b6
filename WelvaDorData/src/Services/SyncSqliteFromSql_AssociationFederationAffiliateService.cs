/*
 * Rebuilds the local SQLite association federation affiliate table from SQL Server. The single
 * method awaits the shared drop-and-recreate service, then calls the affiliate service's
 * parameterless loader and returns its rows. Because the drop finishes first, the loaded rows
 * replace earlier ones rather than adding to them.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_AssociationFederationAffiliateService : ISyncSqliteFromSql_AssociationFederationAffiliateService
    {
        readonly ISqliteAssociationFederationAffiliateService _sqliteAssociationFederationAffiliateService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_AssociationFederationAffiliateService(
            ISqliteAssociationFederationAffiliateService sqliteAssociationFederationAffiliateService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteAssociationFederationAffiliateService = sqliteAssociationFederationAffiliateService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteAssociationFederationAffiliate>> RecreateAndLoadSqliteAssociationFederationAffiliatesAsync(IEnumerable<int> associationFederationAffiliateIds)
        {
            // If the loader throws after this drop, the earlier rows are already gone and the
            // exception reaches the caller.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteAssociationFederationAffiliate>().ConfigureAwait(false);
            return await _sqliteAssociationFederationAffiliateService.LoadSqliteAssociationFederationAffiliatesFromSqlServerAsync().ConfigureAwait(false);
        }

    }

}
