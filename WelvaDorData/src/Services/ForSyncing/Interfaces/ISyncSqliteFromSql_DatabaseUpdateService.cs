/*
 * Declares one async operation that takes no input and reports its outcome only as a bool.
 */
namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_DatabaseUpdateService
{
    Task<bool> CreateIfNotExistSqliteDatabaseUpdatesAsync();
}
