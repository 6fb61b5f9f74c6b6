/*
 * Declares two bool-returning async operations that each take a list of Sqlite fixture members: a
 * sync-up and a delete from the server.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_FixtureMemberService
{
    Task<bool> SyncUpFixtureMembersBulkAsync(IList<SqliteFixtureMember> fixtureMembers);
    Task<bool> DeleteFixtureMembersFromServerAsync(IList<SqliteFixtureMember> deletedMembers);
}
