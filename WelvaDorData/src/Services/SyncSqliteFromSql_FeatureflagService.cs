/*
 * Replaces the local SQLite feature flag table with the current set from SQL Server. The shared
 * service drops and recreates the table, and only after that finishes does the feature flag
 * service load rows, which are returned as loaded.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FeatureflagService : ISyncSqliteFromSql_FeatureflagService
    {
        readonly ISqliteFeatureflagService _sqliteFeatureflagService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FeatureflagService(
            ISqliteFeatureflagService sqliteFeatureflagService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFeatureflagService = sqliteFeatureflagService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteFeatureflag>> RecreateAndLoadSqliteFeatureflagsAsync()
        {
            // Once this drop completes the earlier flags are gone, so a failing load leaves the
            // local table without any flags.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFeatureflag>().ConfigureAwait(false);
            return await _sqliteFeatureflagService.LoadSqliteFeatureflagsFromSqlServerAsync().ConfigureAwait(false);
        }
    }

}
