/*
 * Declares one parameterless async loader that returns Sqlite calendar season rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_CalendarSeasonService
{
    Task<IEnumerable<SqliteCalendarSeason>> RecreateAndLoadSqliteCalendarSeasonsAsync();
}
