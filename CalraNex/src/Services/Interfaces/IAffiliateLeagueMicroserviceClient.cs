/*
 * Declares a client that returns affiliate leagues as SQLite models (all, by affiliate or by id)
 * and starts two syncs.
 */
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Services.Interfaces;

public interface IAffiliateLeagueMicroserviceClient
{
    Task<List<SqliteAffiliateLeague>> GetAllAffiliateLeaguesAsync();
    Task<List<SqliteAffiliateLeague>> GetAffiliateLeaguesByAffiliateIdAsync(int affiliateId);
    /// <summary>
    /// The return type is nullable, so callers must handle a missing league.
    /// </summary>
    Task<SqliteAffiliateLeague?> GetAffiliateLeagueByIdAsync(int leagueId);
    Task SyncAffiliateLeaguesAsync();
    Task SyncAffiliateMembersAsync();
}
