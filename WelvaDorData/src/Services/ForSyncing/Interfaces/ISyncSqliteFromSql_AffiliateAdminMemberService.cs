/*
 * Declares one async method that returns Sqlite affiliate admin member rows for a calendar season
 * id and a user email.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_AffiliateAdminMemberService
{
    Task<IEnumerable<SqliteAffiliateAdminMember>>
        RecreateAndLoadSqliteAffiliateAdminMembersAsync(int calendarSeasonId, string userEmail);
}
