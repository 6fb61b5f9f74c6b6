/*
 * Declares one parameterless async loader that returns Sqlite calendar season fixture rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_CalendarSeasonFixtureService
{
    Task<IEnumerable<SqliteCalendarSeasonFixture>> RecreateAndLoadSqliteCalendarSeasonFixturesAsync();
}
