/*
 * Two-method contract for SqliteAssociationFederationAffiliate records: one loads them from
 * SqlServer, the other gets them, and neither takes a filter.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteAssociationFederationAffiliateService
    {
        Task<IEnumerable<SqliteAssociationFederationAffiliate>> LoadSqliteAssociationFederationAffiliatesFromSqlServerAsync();
        Task<IEnumerable<SqliteAssociationFederationAffiliate>> GetSqliteAssociationFederationAffiliatesAsync();
    }
}
