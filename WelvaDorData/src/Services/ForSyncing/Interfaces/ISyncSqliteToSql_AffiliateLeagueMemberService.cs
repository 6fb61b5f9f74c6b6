/*
 * Declares one bool-returning async operation that takes a list of Sqlite affiliate league member
 * rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_AffiliateLeagueMemberService
{
    Task<bool> SyncUpAffiliateLeagueMembersBulkAsync(IList<SqliteAffiliateLeagueMember> affiliateLeagueMembers);
}
