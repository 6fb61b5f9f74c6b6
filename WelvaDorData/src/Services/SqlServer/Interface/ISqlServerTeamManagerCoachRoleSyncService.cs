namespace WelvaDor.Data.Services.SqlServer.Interface;

/// <summary>
/// Contract for keeping Team Manager and Coach roles in step on the central server.
/// </summary>
public interface ISqlServerTeamManagerCoachRoleSyncService
{
    /// <summary>
    /// Syncs the Team Manager/Coach role to aspnetuserroles via the API when a member is
    /// assigned to a team as a manager or coach. Unlike admin roles (which are immediately
    /// synced to SQL Server), this calls the API so the server-side sync occurs right away,
    /// enabling the user to log in with Team Manager/Coach access on the next login.
    /// Safe to call multiple times (idempotent via IF NOT EXISTS).
    /// </summary>
    Task SyncManagerCoachRoleAsync(int memberId, string memberEmail, int affiliateLeagueV1Id);

    /// <summary>
    /// Removes the Team Manager/Coach role from MemberRoles when a member is removed
    /// from a team. The actual aspnetuserroles deletion is handled by SQL Server trigger
    /// trg_MemberRoles_Delete.
    /// </summary>
    Task DeleteManagerCoachRoleFromMemberRoleAsync(int memberId);

    /// <summary>
    /// Replaces the Team Manager/Coach role between two members for a specific role ID.
    /// Removes all rows for the old member and inserts with the new member.
    /// </summary>
    Task AssignManagerCoachRoleToMemberRoleAsync(int previousMemberId, int newMemberId, string roleId);

    /// <summary>
    /// Deletes the aspnetuserroles row for a manager or coach who has been removed
    /// from a team. Resolves the AspNetUserId via the API before deleting so the
    /// user loses manage/coach-team access on their next log-in.
    /// </summary>
    Task DeleteManagerCoachRoleAsync(int memberId, string memberEmail, int affiliateLeagueId);
}
