/*
 * Declares one parameterless async loader that returns Sqlite card offence rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_CardOffenceService
{
    Task<IEnumerable<SqliteCardOffence>> RecreateAndLoadSqliteCardOffencesAsync();
}
