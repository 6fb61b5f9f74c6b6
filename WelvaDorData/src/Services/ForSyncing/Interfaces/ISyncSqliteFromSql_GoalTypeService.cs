/*
 * Declares one parameterless async loader that returns Sqlite goal type rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_GoalTypeService
{
    Task<IEnumerable<SqliteGoalType>> RecreateAndLoadSqliteGoalTypesAsync();
}
