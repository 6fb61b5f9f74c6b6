/*
 * Declares one async loader that returns Sqlite association federation affiliate rows for a given
 * set of affiliate ids.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_AssociationFederationAffiliateService
{
    Task<IEnumerable<SqliteAssociationFederationAffiliate>> RecreateAndLoadSqliteAssociationFederationAffiliatesAsync(
        IEnumerable<int> associationFederationAffiliateIds);
}
