/*
 * Declares the fixture member operations on the local SQLite store. Most reads and deletes target
 * one side of one fixture through the fixtureId and isHomeTeam pair. Rows can be seeded from
 * league members or loaded per season from SQL Server. Separate queries return rows flagged for
 * sync and soft-deleted rows, and a reset call clears those flags.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteFixtureMemberService
    {
        Task<IEnumerable<SqliteFixtureMember>> GetByFixtureAsync(int fixtureId, bool isHomeTeam);
        Task<IEnumerable<SqliteFixtureMember>> GetPreviousFixtureMembersAsync(int currentFixtureId, int leagueId);
        Task AddAsync(SqliteFixtureMember member);
        Task AddRangeAsync(IEnumerable<SqliteFixtureMember> members);
        Task DeleteAsync(int id);
        Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam);
        /// <summary>
        /// Takes the same fixture and side pair as GetByFixtureAsync and DeleteByFixtureAsync, so a
        /// seeded side can be read back or cleared with those calls.
        /// </summary>
        Task SeedFromLeagueMembersAsync(int fixtureId, bool isHomeTeam,
                               IEnumerable<SqliteAffiliateLeagueMember> leagueMembers);
        Task<IEnumerable<SqliteFixtureMember>> LoadSqliteFixtureMembersFromSqlServerAsync(int calendarSeasonId);
        Task<IEnumerable<SqliteFixtureMember>> GetFixtureMembersSyncRequiredAsync();
        Task UpdateAsync(SqliteFixtureMember member);  
        Task UpdateRangeAsync(IEnumerable<SqliteFixtureMember> members);   
        Task SoftDeleteAsync(int fixtureMemberId); 
        Task<IEnumerable<SqliteFixtureMember>> GetDeletedSyncRequiredAsync(); 
        Task<IEnumerable<SqliteFixtureMember>> GetFixtureMembersSyncRequiredDeleteAsync(); 
        /// <summary>
        /// The caller passes the ids that still need syncing as a set, so each id is given at most
        /// once.
        /// </summary>
        Task ResetSyncRequired(HashSet<int> stillRequiredIds); 
    }
}
