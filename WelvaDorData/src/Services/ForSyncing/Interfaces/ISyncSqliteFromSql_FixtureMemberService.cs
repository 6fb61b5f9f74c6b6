/*
 * Declares one async loader that returns Sqlite fixture member rows for a single calendar season
 * id.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FixtureMemberService
{
    Task<IEnumerable<SqliteFixtureMember>> RecreateAndLoadSqliteFixtureMembersByCalendarSeasonIdAsync(
        int calendarSeasonId);
}
