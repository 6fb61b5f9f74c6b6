/*
 * Declares one async loader that returns Sqlite fixture card event rows for a single calendar
 * season id.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FixtureCardEventService
{
    Task<IEnumerable<SqliteFixtureCardEvent>> RecreateAndLoadSqliteFixtureCardEventsByCalendarSeasonIdAsync(
        int calendarSeasonId);
}
