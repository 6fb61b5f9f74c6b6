/*
 * Declares one async lookup that returns an int?, so callers must handle a null result.
 */
namespace WelvaDor.Data.Services.Interfaces;

public interface ISqlServerAffiliateLeagueMemberService
{
    Task<int?> GetAffiliateLeagueV1IdAsync(int leagueId, int genderId, int associationFederationAffiliateId, int calendarSeasonId, string affiliateLeagueName);
}
