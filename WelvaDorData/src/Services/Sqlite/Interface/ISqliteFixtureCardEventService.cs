using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Contract for fixture card events in the local store. Deletions are kept as soft deletes so
    /// they can sync.
    /// </summary>
    public interface ISqliteFixtureCardEventService
    {
        /// <summary>
        /// Retrieves all card events for a given fixture (home or away team).
        /// </summary>
        Task<IEnumerable<SqliteFixtureCardEvent>> GetByFixtureAsync(int fixtureId, bool isHomeTeam);
        
        /// <summary>
        /// Retrieves all card events for a given calendar season.
        /// </summary>
        Task<IEnumerable<SqliteFixtureCardEvent>> GetByCalendarSeasonAsync(int calendarSeasonId);

        /// <summary>
        /// Retrieves all card events from the most recent fixtures played for a specific league.
        /// </summary>
        /// <param name="currentFixtureId">The ID of the fixture to base the lookup on</param>
        /// <param name="leagueId">The league ID to filter by</param>
        /// <returns>An enumerable collection of card events from the most recent fixture</returns>
        Task<IEnumerable<SqliteFixtureCardEvent>> GetPreviousFixtureCardEventsAsync(int currentFixtureId, int leagueId);

        
        /// <summary>
        /// Adds a new card event to the database.
        /// </summary>
        Task AddAsync(SqliteFixtureCardEvent cardEvent);
        
        /// <summary>
        /// Adds multiple card events to the database.
        /// </summary>
        Task AddRangeAsync(IEnumerable<SqliteFixtureCardEvent> cardEvents);
        
        /// <summary>
        /// Deletes a card event by its ID.
        /// </summary>
        Task DeleteAsync(int id);

        /// <summary>
        /// Marks a card event as deleted (IsDeleted = 1, SyncRequired = 1) without actually removing it.
        /// Used to track deletions for proper sync to SQL Server.
        /// </summary>
        Task MarkAsDeletedAsync(int id);
        
        /// <summary>
        /// Deletes all card events for a fixture and team type (home or away).
        /// </summary>
        Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam);

        /// <summary>
        /// Retrieves all card event items for a calendar season from an API asynchronously.
        /// </summary>
        /// <param name="calendarSeasonId">The calendar season id.</param>
        /// <returns>Card events</returns>
        Task<IEnumerable<SqliteFixtureCardEvent>> LoadSqliteFixtureCardEventsFromSqlServerAsync(int calendarSeasonId);

        /// <summary>
        /// Retrieves card event items that requires to be synced to SQL Server from the SQLite database.
        /// </summary>
        /// <returns>Card events with sync required flag = 1.</returns>
        Task<IEnumerable<SqliteFixtureCardEvent>> GetFixtureCardEventsSyncRequiredAsync();

        /// <summary>
        /// Updates an existing card event in the database.
        /// </summary>
        Task UpdateAsync(SqliteFixtureCardEvent cardEvent);
        
        /// <summary>
        /// Updates multiple card events in the database.
        /// </summary>
        Task UpdateRangeAsync(IEnumerable<SqliteFixtureCardEvent> cardEvents);
    }
}
