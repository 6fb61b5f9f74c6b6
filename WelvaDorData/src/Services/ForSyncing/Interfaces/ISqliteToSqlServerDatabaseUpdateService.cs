/*
 * Single-method contract that takes no arguments and returns one SqliteDatabaseUpdate record.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncing.Interfaces;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces
{
    public interface ISqliteToSqlServerDatabaseUpdateService
    {
        Task<SqliteDatabaseUpdate> GetSqliteToSqlServerDatabaseUpdateAsync();
    }
}
