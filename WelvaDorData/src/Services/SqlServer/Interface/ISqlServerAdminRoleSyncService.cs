/*
 * Declares role operations keyed by member id and email, all returning a Task with no result. Two
 * pending-role passes are keyed by user email; only SyncPendingMemberRolesAsync also takes a
 * connection string.
 */
namespace WelvaDor.Data.Services.SqlServer.Interface;

public interface ISqlServerAdminRoleSyncService
{
    Task SyncAdminRoleAsync(int memberId, string memberEmail);
    Task SyncRoleAsync(int memberId, string memberEmail, string roleId);

    Task DeleteAdminRoleAsync(int memberId, string memberEmail);

    Task SyncPendingAffiliateAdminRolesAsync(string userEmail);
    Task SyncPendingMemberRolesAsync(string userEmail, string connectionString);
}
