/*
 * Declares one async loader that takes a season id, a user email and a user role, and returns
 * current-season member rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_MemberService
{
    Task<IEnumerable<SqliteCurrentSeasonMember>> RecreateAndLoadSqliteMembersAsync(
        int calendarSeasonId, string userEmail, string userRole);
}
