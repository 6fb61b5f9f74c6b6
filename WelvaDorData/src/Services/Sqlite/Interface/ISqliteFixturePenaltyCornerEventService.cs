/*
 * Declares the penalty corner event operations on the local SQLite store. Reads and deletes target
 * one fixture side through fixtureId and isHomeTeam, alongside single and batch adds and updates.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteFixturePenaltyCornerEventService
    {
        Task<IEnumerable<SqliteFixturePenaltyCornerEvent>> GetByFixtureAsync(int fixtureId, bool isHomeTeam);
        Task AddAsync(SqliteFixturePenaltyCornerEvent penaltyCornerEvent);
        Task AddRangeAsync(IEnumerable<SqliteFixturePenaltyCornerEvent> penaltyCornerEvents);
        Task DeleteAsync(int id);
        Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam);
        /// <summary>
        /// Loads rows for one calendar season from SQL Server, and a separate query returns rows
        /// flagged for sync.
        /// </summary>
        Task<IEnumerable<SqliteFixturePenaltyCornerEvent>> LoadSqliteFixturePenaltyCornerEventsFromSqlServerAsync(int calendarSeasonId);
        Task<IEnumerable<SqliteFixturePenaltyCornerEvent>> GetFixturePenaltyCornerEventsSyncRequiredAsync();
        Task UpdateAsync(SqliteFixturePenaltyCornerEvent penaltyCornerEvent); 
        Task UpdateRangeAsync(IEnumerable<SqliteFixturePenaltyCornerEvent> penaltyCornerEvents); 
    }
}
