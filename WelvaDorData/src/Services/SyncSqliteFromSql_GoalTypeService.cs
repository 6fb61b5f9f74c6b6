/*
 * Rebuilds the SqliteGoalType table in the local SQLite store and refills it from SQL Server. The
 * one method first awaits the drop-and-recreate step, then returns whatever the goal type
 * service's load produces.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_GoalTypeService : ISyncSqliteFromSql_GoalTypeService
    {
        private readonly ISqliteGoalTypeService _sqliteGoalTypeService;
        private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_GoalTypeService(ISqliteGoalTypeService sqliteGoalTypeService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteGoalTypeService = sqliteGoalTypeService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteGoalType>> RecreateAndLoadSqliteGoalTypesAsync()
        {
            // The rebuild is awaited to completion, so the load below starts only after it is
            // done. ConfigureAwait(false) lets the rest run without the caller's synchronization
            // context.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteGoalType>()
                .ConfigureAwait(false);

            return await _sqliteGoalTypeService.LoadSqliteGoalTypesFromSqlServerAsync().ConfigureAwait(false);
        }
    }
}
