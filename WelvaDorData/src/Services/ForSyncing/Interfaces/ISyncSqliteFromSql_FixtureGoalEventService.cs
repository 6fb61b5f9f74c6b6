/*
 * Declares one async loader that returns Sqlite fixture goal event rows for a single calendar
 * season id.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FixtureGoalEventService
{
    Task<IEnumerable<SqliteFixtureGoalEvent>> RecreateAndLoadSqliteFixtureGoalEventsByCalendarSeasonIdAsync(
        int calendarSeasonId);
}
