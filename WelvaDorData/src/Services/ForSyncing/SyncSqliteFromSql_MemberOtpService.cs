using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Merges the server's one-time PIN into the local table. The table is not dropped, because it
/// holds PINs set on this device that may not have been uploaded yet.
/// </summary>
public class SyncSqliteFromSql_MemberOtpService : ISyncSqliteFromSql_MemberOtpService
{
    private readonly ISqliteMemberOtpService _sqliteMemberOtpService;
    private readonly ISqliteDropAndRecreateTableService _sqliteDropAndRecreateTableService;

    public SyncSqliteFromSql_MemberOtpService(ISqliteMemberOtpService sqliteMemberOtpService,
        ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService)
    {
        _sqliteMemberOtpService = sqliteMemberOtpService;
        _sqliteDropAndRecreateTableService = sqliteDropAndRecreateTableService;
    }

    public async Task<IEnumerable<SqliteMemberOtp>> RecreateAndLoadSqliteMemberOtpsAsync()
    {
        await _sqliteDropAndRecreateTableService.CreateTableAsync<SqliteMemberOtp>().ConfigureAwait(false);
        return await _sqliteMemberOtpService.LoadSqliteMemberOtpsFromSqlServerAsync().ConfigureAwait(false);
    }
}
