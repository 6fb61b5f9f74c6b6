using WelvaDor.Data.Models.Results;
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Service responsible for syncing SQLite data TO SQL Server.
/// This is the reverse direction of SqlServerSyncService.
/// </summary>
public interface ISyncSqlServerFromSqlLiteService
{
    /// <summary>
    /// Syncs AffiliateAdmins from SQLite to SQL Server
    /// </summary>
    /// <param name="admins">List of SQLite AffiliateAdmins to sync to SQL Server</param>
    /// <param name="deleteMissing">Whether to delete SQL Server records not in SQLite list</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Sync result</returns>
    Task<SyncResult> SyncAffiliateAdminsAsync(
        List<SqliteAffiliateAdmin> admins,
        bool deleteMissing = false,
        CancellationToken cancellationToken = default);
}
