using WelvaDor.Data.Models.SqlServer;

namespace CalraNex.Services;

/// <summary>
/// Interface for direct SQL Server operations related to member league assignments
/// Used when microservice is unavailable
/// </summary>
public interface IDirectSqlServerMemberLeagueService
{
    /// <summary>
    /// Retrieves all members for a specific affiliate and gender from SQL Server
    /// </summary>
    /// <param name="associationFederationAffiliateId">The affiliate ID to filter by</param>
    /// <param name="genderId">The gender ID to filter by</param>
    /// <param name="calendarSeasonId">The season ID to filter by</param>
    /// <returns>Collection of member view models</returns>
    Task<IEnumerable<SqlServerAffiliateLeagueMemberView>> GetMembersByAffiliateAndGenderAsync(
        int associationFederationAffiliateId,
        int genderId,
        int calendarSeasonId);

    /// <summary>
    /// Updates a member's affiliate league assignment directly in SQL Server
    /// </summary>
    /// <param name="memberId">The member ID to update</param>
    /// <param name="affiliateLeagueMemberV1Id">Current affiliate league member assignment</param>
    /// <param name="newAffiliateLeagueV1Id">New affiliate league assignment</param>
    /// <param name="associationFederationAffiliateId">The affiliate ID (for validation)</param>
    /// <param name="genderId">The gender ID (for validation)</param>
    /// <param name="calendarSeasonId">The season ID (for validation)</param>
    /// <returns>Tuple indicating success and updated league ID, or null if failed</returns>
    Task<(bool Success, int? AffiliateLeagueMemberV1Id)> UpdateMemberLeagueAssignmentAsync(
        int memberId,
        int? affiliateLeagueMemberV1Id,
        int? newAffiliateLeagueV1Id,
        int associationFederationAffiliateId,
        int genderId,
        int calendarSeasonId);

    /// <summary>
    /// Updates a member's player number directly in SQL Server
    /// </summary>
    /// <param name="memberId">The member ID to update</param>
    /// <param name="affiliateLeagueV1Id">The affiliate league ID the member is assigned to</param>
    /// <param name="playerNumber">The new player number</param>
    /// <param name="calendarSeasonId">The season ID</param>
    /// <returns>True if update was successful, false otherwise</returns>
    Task<bool> UpdatePlayerNumberAsync(
        int memberId,
        int? affiliateLeagueV1Id,
        string playerNumber,
        int calendarSeasonId);

    /// <summary>
    /// Creates a new member directly in SQL Server
    /// </summary>
    /// <param name="name">Member's first name</param>
    /// <param name="surname">Member's surname</param>
    /// <param name="email">Member's email</param>
    /// <param name="idNumber">Member's ID number</param>
    /// <param name="cellphone">Member's cellphone number</param>
    /// <param name="affiliateId">The affiliate ID the member belongs to</param>
    /// <param name="genderId">The gender ID of the member</param>
    /// <param name="registrationTypeId">The registration type ID (1 = player)</param>
    /// <param name="calendarSeasonId">The season ID</param>
    /// <returns>Tuple with success status, new member ID, error message if failed, and new affiliate member ID</returns>
    Task<(bool Success, int? NewMemberId, string ErrorMessage, int? NewAffiliateMemberId)> CreateMemberAsync(
        string name,
        string surname,
        string email,
        string idNumber,
        string cellphone,
        int? affiliateId,
        int? genderId,
        int registrationTypeId,
        int calendarSeasonId);
}
