/*
 * Declares one async loader that returns Sqlite fixture penalty corner event rows for a single
 * calendar season id.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FixturePenaltyCornerEventService
{
    Task<IEnumerable<SqliteFixturePenaltyCornerEvent>>
        RecreateAndLoadSqliteFixturePenaltyCornerEventsByCalendarSeasonIdAsync(int calendarSeasonId);
}
