/*
 * Declares two async loaders of Sqlite affiliate member rows for a calendar season; only one of
 * them also takes a user email.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_AffiliateMemberService
{
    Task<IEnumerable<SqliteAffiliateMember>> RecreateAndLoadSqliteAffiliateMembersAsync(int calendarSeasonId, string userEmail);
    Task<IEnumerable<SqliteAffiliateMember>> RecreateAndLoadSqliteAffiliateMembersAsync(int calendarSeasonId);
}
