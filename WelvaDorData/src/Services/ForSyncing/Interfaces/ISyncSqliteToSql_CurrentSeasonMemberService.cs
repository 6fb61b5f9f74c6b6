/*
 * Declares two bool-returning async operations on current-season members: one for a single
 * member's personal information, and one for a list of members.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_CurrentSeasonMemberService
{
    Task<bool> SyncUpCurrentSeasonMemberPersonalInfoAsync(
        SqliteCurrentSeasonMember sqliteCurrentSeasonMember);
    Task<bool> SyncUpCurrentSeasonMembersBulkAsync(IList<SqliteCurrentSeasonMember> members);
}
