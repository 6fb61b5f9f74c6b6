/*
 * Declares two bool-returning async operations on affiliate admins. One takes a sequence of Sqlite
 * rows; the other deletes by the combination of affiliate id, member V1 id and season id.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_AffiliateAdminService
{
    Task<bool> SyncUpAffiliateAdminsBulkAsync(IEnumerable<SqliteAffiliateAdmin> affiliateAdmins);
    Task<bool> DeleteAffiliateAdminAsync(int associationFederationAffiliateId, int affiliateMemberV1Id, int calendarSeasonId);
}
