/*
 * Declares four async loaders of Sqlite affiliate league member rows. They are keyed by one league
 * V1 id, by a set of league ids with a season, by a set of affiliate admin ids with a season, or
 * by a season alone.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_AffiliateLeagueMemberService
{
    /// <summary>
    /// forceOverwrite defaults to false on every member, so any caller that omits it passes false.
    /// </summary>
    Task<IEnumerable<SqliteAffiliateLeagueMember>> RecreateAndLoadSqliteAffiliateLeagueMembersAsync(int affiliateLeagueV1Id, bool forceOverwrite = false);
    Task<IEnumerable<SqliteAffiliateLeagueMember>> RecreateAndLoadSqliteAffiliateLeagueMembersAsync(IEnumerable<int> affiliateLeagueV1Ids, int calendarSeasonId, bool forceOverwrite = false);
    Task<IEnumerable<SqliteAffiliateLeagueMember>> RecreateAndLoadSqliteAffiliateLeagueMembersByAffiliateAdminAsync(IEnumerable<int> affiliateAdminIds, int calendarSeasonId, bool forceOverwrite = false);
    Task<IEnumerable<SqliteAffiliateLeagueMember>> RecreateAndLoadSqliteAffiliateLeagueMembersByCalendarSeasonAsync(int calendarSeasonId, bool forceOverwrite = false);
}
