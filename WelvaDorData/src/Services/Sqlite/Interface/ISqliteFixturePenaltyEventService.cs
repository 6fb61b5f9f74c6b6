/*
 * Declares the penalty event operations on the local SQLite store. Reads and deletes target one
 * fixture side, with single and batch writes, a per-season load from SQL Server and a
 * sync-required query.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteFixturePenaltyEventService
    {
        Task<IEnumerable<SqliteFixturePenaltyEvent>> GetByFixtureAsync(int fixtureId, bool isHomeTeam);
        /// <summary>
        /// Takes the current fixture and a league, the same parameters as the member service's
        /// previous-fixture lookup.
        /// </summary>
        Task<IEnumerable<SqliteFixturePenaltyEvent>> GetPreviousFixturePenaltyEventsAsync(int currentFixtureId, int leagueId);
        Task AddAsync(SqliteFixturePenaltyEvent penaltyEvent);
        Task AddRangeAsync(IEnumerable<SqliteFixturePenaltyEvent> penaltyEvents);
        Task DeleteAsync(int id);
        Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam);
        Task<IEnumerable<SqliteFixturePenaltyEvent>> LoadSqliteFixturePenaltyEventsFromSqlServerAsync(int calendarSeasonId);
        Task<IEnumerable<SqliteFixturePenaltyEvent>> GetFixturePenaltyEventsSyncRequiredAsync();
        Task UpdateAsync(SqliteFixturePenaltyEvent penaltyEvent);  
        Task UpdateRangeAsync(IEnumerable<SqliteFixturePenaltyEvent> penaltyEvents);  
    }
}
