/*
 * Declares one bool-returning async operation that takes Sqlite affiliate league rows together
 * with a byMemberId value.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_AffiliateLeagueService
{
    Task<bool> SyncUpAffiliateLeaguesBulkAsync(
        IEnumerable<SqliteAffiliateLeague> affiliateLeagues, int byMemberId);
}
