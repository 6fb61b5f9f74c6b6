/*
 * Client contract that returns affiliate leagues as Sqlite model records and starts syncs of
 * leagues and current-season members.
 */
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Services;

public interface IAffiliateLeagueMicroserviceClient
{
    Task<List<SqliteAffiliateLeague>> GetAllAffiliateLeaguesAsync();
    Task<List<SqliteAffiliateLeague>> GetAffiliateLeaguesByAffiliateIdAsync(int affiliateId);
    Task<SqliteAffiliateLeague> GetAffiliateLeagueByIdAsync(int leagueId);
    Task SyncAffiliateLeaguesAsync();
    Task SyncCurrentSeasonMembersAsync();
}
