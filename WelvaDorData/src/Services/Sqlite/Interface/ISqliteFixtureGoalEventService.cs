using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Contract for fixture goal events in the local store. Use MarkAsDeletedAsync when the
    /// deletion must reach SQL Server.
    /// </summary>
    public interface ISqliteFixtureGoalEventService
    {
        /// <summary>
        /// Retrieves all goal events for a given fixture (home or away team).
        /// </summary>
        Task<IEnumerable<SqliteFixtureGoalEvent>> GetByFixtureAsync(int fixtureId, bool isHomeTeam);

        /// <summary>
        /// Retrieves all goal events from the most recent fixtures played for a specific league.
        /// </summary>
        /// <param name="currentFixtureId">The ID of the fixture to base the lookup on</param>
        /// <param name="leagueId">The league ID to filter by</param>
        /// <returns>An enumerable collection of goal events from the most recent fixture</returns>
        Task<IEnumerable<SqliteFixtureGoalEvent>> GetPreviousFixtureGoalEventsAsync(int currentFixtureId, int leagueId);

        /// <summary>
        /// Adds a new goal event to the database.
        /// </summary>
        Task AddAsync(SqliteFixtureGoalEvent goalEvent);

        /// <summary>
        /// Adds multiple goal events to the database.
        /// </summary>
        Task AddRangeAsync(IEnumerable<SqliteFixtureGoalEvent> goalEvents);

        /// <summary>
        /// Deletes a goal event by its ID (hard delete).
        /// Use MarkAsDeletedAsync instead if deletion needs to sync to SQL Server.
        /// </summary>
        Task DeleteAsync(int id);

        /// <summary>
        /// Marks a goal event as deleted (IsDeleted = 1, SyncRequired = 1) without actually removing it.
        /// Used to track deletions for proper sync to SQL Server.
        /// </summary>
        Task MarkAsDeletedAsync(int id);

        /// <summary>
        /// Deletes all goal events for a fixture and team type (home or away).
        /// </summary>
        Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam);

        /// <summary>
        /// Retrieves all goal event items for a calendar season from an API asynchronously.
        /// </summary>
        /// <param name="calendarSeasonId">The calendar season id.</param>
        /// <returns>Goal events for the calendar season</returns>
        Task<IEnumerable<SqliteFixtureGoalEvent>> LoadSqliteFixtureGoalEventsFromSqlServerAsync(int calendarSeasonId);

        /// <summary>
        /// Retrieves goal event items that require to be synced to SQL Server from the SQLite database.
        /// </summary>
        /// <returns>Goal events with sync required flag = 1.</returns>
        Task<IEnumerable<SqliteFixtureGoalEvent>> GetFixtureGoalEventsSyncRequiredAsync();

        /// <summary>
        /// Updates an existing goal event in the database.
        /// </summary>
        Task UpdateAsync(SqliteFixtureGoalEvent goalEvent);

        /// <summary>
        /// Updates multiple goal events in the database.
        /// </summary>
        Task UpdateRangeAsync(IEnumerable<SqliteFixtureGoalEvent> goalEvents);
    }
}
