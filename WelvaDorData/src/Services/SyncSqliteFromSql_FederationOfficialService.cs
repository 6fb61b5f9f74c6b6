/*
 * Syncs the local SQLite federation official table from SQL Server in two ways.
 * RecreateAndLoadSqliteFederationOfficialsAsync drops and recreates the table before loading, so
 * only freshly loaded officials remain. MergeAndLoadSqliteTechTableAdminOfficialsAsync skips the
 * drop and hands straight to a separate loader, so this method itself removes no rows. Calling the
 * recreate method after the merge one would discard what the merge loaded.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;

namespace WelvaDor.Data.Services
{
    public class SyncSqliteFromSql_FederationOfficialService : ISyncSqliteFromSql_FederationOfficialService
    {

        readonly ISqliteFederationOfficialService _sqliteFederationOfficialService;
        readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

        public SyncSqliteFromSql_FederationOfficialService(
            ISqliteFederationOfficialService sqliteFederationOfficialService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
        {
            _sqliteFederationOfficialService = sqliteFederationOfficialService;
            _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteFederationOfficial>> RecreateAndLoadSqliteFederationOfficialsAsync()
        {
            await _sqliteDropAndRecreateTableService.DropAndRecreateTableAsync<SqliteFederationOfficial>().ConfigureAwait(false);
            return await _sqliteFederationOfficialService.LoadSqliteFederationOfficialsFromSqlServerAsync().ConfigureAwait(false);
        }
        public async Task<IEnumerable<SqliteFederationOfficial>> MergeAndLoadSqliteTechTableAdminOfficialsAsync()
        {
            return await _sqliteFederationOfficialService.LoadSqliteTechTableAdminOfficialsFromSqlServerAsync().ConfigureAwait(false);
        }
    }

}
