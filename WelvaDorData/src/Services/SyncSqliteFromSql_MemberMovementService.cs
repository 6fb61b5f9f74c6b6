/*
 * Rebuilds the SqliteMemberMovement table in the local SQLite store and refills it from SQL
 * Server. The constructor keeps the two injected services, and the single method runs them in a
 * fixed order: first it drops and recreates the table, then it loads and returns the movement
 * rows.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_MemberMovementService : ISyncSqliteFromSql_MemberMovementService
    {
        private readonly ISqliteMemberMovementService _sqliteMemberMovementService;
        private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_MemberMovementService(ISqliteMemberMovementService sqliteMemberMovementService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteMemberMovementService = sqliteMemberMovementService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteMemberMovement>> RecreateAndLoadSqliteMemberMovementsAsync(
            int calendarSeasonId, string userEmail)
        {
            // The table rebuild is fully awaited first, so the load below begins only once the
            // rebuild has finished.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteMemberMovement>()
                .ConfigureAwait(false);

            return await _sqliteMemberMovementService.LoadSqliteMemberMovementsFromSqlServerAsync().ConfigureAwait(false);
        }
    }
}
