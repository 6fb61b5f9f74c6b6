/*
 * Maps each Team Manager/Coach role operation to a POST on a TeamManagerCoachRole endpoint, with a
 * body built as an anonymous object from the method's arguments. The sending is left to the
 * inherited SendAsync.
 */
using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Asks the API to add or remove the Team Manager/Coach role; failures are logged and swallowed,
/// as in SqlServerAdminRoleSyncService.
/// </summary>
public class SqlServerTeamManagerCoachRoleSyncService : SqlServerApiServiceBase, ISqlServerTeamManagerCoachRoleSyncService
{
    /// <summary>
    /// The role id used in the body of three of the four calls.
    /// </summary>
    private const string RoleId = ApplicationConstants.MemberRole.TeamManagerCoachRoleId;

    public SqlServerTeamManagerCoachRoleSyncService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// The body's field names are taken from the parameter names, so renaming a parameter renames
    /// the field the API receives.
    /// </summary>
    public Task SyncManagerCoachRoleAsync(int memberId, string memberEmail, int affiliateLeagueV1Id) =>
        SendAsync(HttpMethod.Post, "TeamManagerCoachRole/SyncManagerCoachRole", new { memberId, roleId = RoleId, memberEmail, affiliateLeagueV1Id });

    public Task DeleteManagerCoachRoleFromMemberRoleAsync(int memberId) =>
        SendAsync(HttpMethod.Post, "TeamManagerCoachRole/DeleteManagerCoachRoleFromMemberRole", new { memberId, roleId = RoleId });

    /// <summary>
    /// Sends both member ids and the caller's roleId instead of the RoleId constant.
    /// </summary>
    public Task AssignManagerCoachRoleToMemberRoleAsync(int previousMemberId, int newMemberId, string roleId) =>
        SendAsync(HttpMethod.Post, "TeamManagerCoachRole/UpdateManagerCoachRoleMember", new { previousMemberId, newMemberId, roleId });

    /// <summary>
    /// The league id goes out here as affiliateLeagueId, but as affiliateLeagueV1Id in
    /// SyncManagerCoachRoleAsync.
    /// </summary>
    public Task DeleteManagerCoachRoleAsync(int memberId, string memberEmail, int affiliateLeagueId) =>
        SendAsync(HttpMethod.Post, "TeamManagerCoachRole/DeleteManagerCoachRole", new { memberId, roleId = RoleId, memberEmail, affiliateLeagueId });
}
