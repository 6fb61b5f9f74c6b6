namespace CalraNex.Services;

/// <summary>
/// Handles downsync of server data to local SQLite for roles and policies.
/// </summary>
public interface IDataSyncDownService
{
    Task RunSyncRoutineAsync(string userEmail, IReadOnlyList<string> userRoles);
    /// <summary>
    /// Same inputs as the routine sync, but a separate entry point.
    /// </summary>
    Task RunHardSyncAsync(string userEmail, IReadOnlyList<string> userRoles);
    Task SyncPendingAffiliateAdminRolesAsync(string userEmail);
    Task SyncPendingMemberRolesAsync(string userEmail);
    Task RunStartupMigrationsAsync();
    /// <summary>
    /// Reports whether a sync is running, so callers can avoid starting another.
    /// </summary>
    bool IsSyncing { get; }
}
