/*
 * Declares three async loaders. Two return Sqlite current-season member rows, either unfiltered or
 * for a set of association federation affiliate ids within a season; the third returns the
 * separate SqliteAllCurrentSeasonMember type.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_CurrentSeasonMemberService
{
    Task<IEnumerable<SqliteCurrentSeasonMember>> RecreateAndLoadSqliteCurrentSeasonMembersAsync();
    Task<IEnumerable<SqliteCurrentSeasonMember>> RecreateAndLoadSqliteCurrentSeasonMemberByAffiliateAdminsAsync(
        IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId);
    Task<IEnumerable<SqliteAllCurrentSeasonMember>> RecreateAndLoadSqliteAllCurrentSeasonMembersAsync();
}
