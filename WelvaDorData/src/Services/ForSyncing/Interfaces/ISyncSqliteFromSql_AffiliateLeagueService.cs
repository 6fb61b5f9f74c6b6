/*
 * Declares two async loaders of Sqlite affiliate league rows: one for a single association
 * federation affiliate id, and one for a set of such ids within one calendar season.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_AffiliateLeagueService
{
    Task<IEnumerable<SqliteAffiliateLeague>> RecreateAndLoadSqliteAffiliateLeaguesAsync(int associationFederationAffiliateId);
    Task<IEnumerable<SqliteAffiliateLeague>> RecreateAndLoadSqliteAffiliateLeaguesAsync(IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId);
}
