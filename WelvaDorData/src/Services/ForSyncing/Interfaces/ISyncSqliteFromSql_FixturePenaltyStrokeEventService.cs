/*
 * Declares one async loader that returns Sqlite fixture penalty stroke event rows for a single
 * calendar season id.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FixturePenaltyStrokeEventService
{
    Task<IEnumerable<SqliteFixturePenaltyStrokeEvent>>
        RecreateAndLoadSqliteFixturePenaltyStrokeEventsByCalendarSeasonIdAsync(int calendarSeasonId);
}
