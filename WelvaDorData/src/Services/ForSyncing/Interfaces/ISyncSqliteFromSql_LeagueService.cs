/*
 * Declares one parameterless async loader that returns Sqlite league rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_LeagueService
{
    Task<IEnumerable<SqliteLeague>> RecreateAndLoadSqliteLeaguesAsync();
}
