namespace WelvaDor.Data.Models;

/// <summary>
/// Role ids of federation and affiliate admins towards a league.
/// </summary>
public enum FedAffAdminLeagueRoleId
{
    Admin = 1
}
