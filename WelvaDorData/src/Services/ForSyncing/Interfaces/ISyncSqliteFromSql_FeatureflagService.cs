/*
 * Declares one parameterless async loader that returns SqliteFeatureflag rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_FeatureflagService
{
    Task<IEnumerable<SqliteFeatureflag>> RecreateAndLoadSqliteFeatureflagsAsync();
}
