/*
 * Declares reads, writes and a lookup for affiliate league members over SqlServer models. Some
 * reads return SqlServerAffiliateLeagueMemberView rows and others return
 * SqlServerAffiliateLeagueMember rows. Because of this, the single-league and multi-league
 * overloads of GetSqlServerAffiliateLeagueMembersFromApiAsync give back different types and cannot
 * be swapped.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface;

public interface ISqlServerAffiliateLeagueMemberService
{
    Task<IEnumerable<SqlServerAffiliateLeagueMemberView>>
        GetSqlServerAffiliateLeagueMembersFromApiAsync(int affiliateLeagueV1Id);

    Task<IEnumerable<SqlServerAffiliateLeagueMember>>
        GetSqlServerAffiliateLeagueMembersFromApiAsync(IEnumerable<int> affiliateLeagueV1Ids, int calendarSeasonId);

    /// <summary>
    /// Add, bulk add, upsert, delete and league reassignment each report their outcome only as a
    /// bool.
    /// </summary>
    Task<bool> AddSqlServerAffiliateLeagueMemberAsync(SqlServerAffiliateLeagueMember member);
	
    Task<bool> AddSqlServerAffiliateLeagueMembersAsync(IEnumerable<SqlServerAffiliateLeagueMember> members);
    Task<bool> DeleteSqlServerAffiliateLeagueMemberAsync(int affiliateLeagueV1Id, int affiliateMemberV1Id, int calendarSeasonId);
    
    Task<IEnumerable<SqlServerAffiliateLeagueMember>> GetSqlServerAffiliateLeagueMembersByAffiliateAdminFromApiAsync(
        IEnumerable<int> affiliateAdminIds, int calendarSeasonId);
    Task<IEnumerable<SqlServerAffiliateLeagueMember>> GetSqlServerAffiliateLeagueMembersByCalendarSeasonIdFromApiAsync(
        int calendarSeasonId);
    Task<bool> UpsertSqlServerAffiliateLeagueMembersAsync(IEnumerable<SqlServerAffiliateLeagueMember> members);
    
    Task<IEnumerable<SqlServerAffiliateLeagueMemberView>> GetAffiliateLeagueMembersByAffiliateAndGenderAsync(int associationFederationAffiliateId, int genderId, int calendarSeasonId);
    /// <summary>
    /// newAffiliateLeagueV1Id is an int?, so a caller may pass null as the target league.
    /// </summary>
    Task<bool> UpdateMemberLeagueAssignmentAsync(int memberId, int? newAffiliateLeagueV1Id, int associationFederationAffiliateId, int genderId, int calendarSeasonId);
    /// <summary>
    /// Has the same parameter list and the same int? result as the method on
    /// WelvaDor.Data.Services.Interfaces.ISqlServerAffiliateLeagueMemberService.
    /// </summary>
    Task<int?> GetAffiliateLeagueV1IdAsync(int leagueId, int genderId, int associationFederationAffiliateId, int calendarSeasonId, string affiliateLeagueName);
}
