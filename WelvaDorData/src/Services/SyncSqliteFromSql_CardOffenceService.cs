/*
 * Replaces the local SQLite card offence table with a fresh copy from SQL Server. The method
 * awaits the shared service that drops and recreates the table, then loads through the card
 * offence service with no filter and returns those rows.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_CardOffenceService : ISyncSqliteFromSql_CardOffenceService
    {
        readonly ISqliteCardOffenceService _sqliteCardOffenceService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_CardOffenceService(
            ISqliteCardOffenceService sqliteCardOffenceService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteCardOffenceService = sqliteCardOffenceService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteCardOffence>> RecreateAndLoadSqliteCardOffencesAsync()
        {
            // Once this drop completes the earlier offences are gone, so a failing load leaves the
            // table without them.
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteCardOffence>().ConfigureAwait(false);
            return await _sqliteCardOffenceService.LoadSqliteCardOffencesFromSqlServerAsync().ConfigureAwait(false);
        }
    }
}
