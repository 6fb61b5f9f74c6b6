/*
 * Declares the penalty stroke event operations on the local SQLite store. They cover reads, writes
 * and a per-season SQL Server load.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteFixturePenaltyStrokeEventService
    {
        /// <summary>
        /// Keyed by federation fixture id with no side flag, unlike the other event services, and
        /// returns a List.
        /// </summary>
        Task<List<SqliteFixturePenaltyStrokeEvent>> GetByFederationFixtureIdAsync(int federationFixtureId);
        Task<IEnumerable<SqliteFixturePenaltyStrokeEvent>> GetFixturePenaltyStrokeEventsSyncRequiredAsync();
        Task<IEnumerable<SqliteFixturePenaltyStrokeEvent>> LoadSqliteFixturePenaltyStrokeEventsFromSqlServerAsync(int calendarSeasonId);
        Task AddAsync(SqliteFixturePenaltyStrokeEvent entity);
        Task UpdateAsync(SqliteFixturePenaltyStrokeEvent entity);
        Task DeleteAsync(int id);
        /// <summary>
        /// Exists alongside DeleteAsync, which takes the same id.
        /// </summary>
        Task MarkAsDeletedAsync(int id);
    }
}
