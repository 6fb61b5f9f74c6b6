/*
 * Reads affiliate league records as JSON from a microservice through an injected HttpClient, asks
 * that service to run a league sync, and hands current-season member reloads to an injected sync
 * service. Each HTTP method logs the request, turns non-success status codes into exceptions with
 * EnsureSuccessStatusCode, logs any failure and rethrows it unchanged, so callers see the original
 * exception. Methods that return lists never return null, because a null JSON result becomes an
 * empty list.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;


namespace CalraNex.Services;

/// <summary>
/// HTTP client for consuming affiliate league microservice endpoints
/// </summary>
public class AffiliateLeagueMicroserviceClient : IAffiliateLeagueMicroserviceClient
{
    /// <summary>
    /// The request paths below are relative, so they only resolve when this client has a
    /// BaseAddress set by whoever configures it.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILogger<AffiliateLeagueMicroserviceClient> _logger;
    private readonly ISyncSqliteFromSql_AffiliateMemberService _syncAffiliateMemberService;
    private readonly ISyncSqliteFromSql_CurrentSeasonMemberService _syncCurrentSeasonMemberService;
    private readonly ISqliteAffiliateMemberService _sqliteAffiliateMemberService;

    /// <summary>
    /// Only stores the dependencies; no request is sent until a method is called.
    /// </summary>
    public AffiliateLeagueMicroserviceClient(
        HttpClient httpClient,
        ILogger<AffiliateLeagueMicroserviceClient> logger, ISyncSqliteFromSql_AffiliateMemberService syncAffiliateMemberService,
        ISyncSqliteFromSql_CurrentSeasonMemberService syncCurrentSeasonMemberService,
        ISqliteAffiliateMemberService sqliteAffiliateMemberService)

    {
        _httpClient = httpClient;
        _logger = logger;
        _syncAffiliateMemberService = syncAffiliateMemberService;
        _syncCurrentSeasonMemberService = syncCurrentSeasonMemberService;
        _sqliteAffiliateMemberService = sqliteAffiliateMemberService;
    }


    /// <summary>
    /// Get all affiliate leagues
    /// </summary>
    public async Task<List<SqliteAffiliateLeague>> GetAllAffiliateLeaguesAsync()
    {
        try
        {
            _logger.LogInformation("Fetching all affiliate leagues from microservice");
            var response = await _httpClient.GetAsync("api/AffiliateLeague/GetAffiliateLeagues");
            // Any non-2xx status becomes an HttpRequestException here, which the first catch logs
            // with its HTTP-specific message.
            response.EnsureSuccessStatusCode();
            var leagues = await response.Content.ReadFromJsonAsync<List<SqliteAffiliateLeague>>();
            // ReadFromJsonAsync gives null when the body is the JSON literal null; coalescing
            // turns that into an empty list, so callers can iterate without a null check.
            return leagues ?? new List<SqliteAffiliateLeague>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "HTTP error fetching all affiliate leagues");
            // A bare throw keeps the original stack trace; the general catch below then covers
            // other failures, such as a body that is not valid JSON for the list type.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching all affiliate leagues");
            throw;
        }
    }

    /// <summary>
    /// Get affiliate leagues by affiliate ID
    /// </summary>
    public async Task<List<SqliteAffiliateLeague>> GetAffiliateLeaguesByAffiliateIdAsync(int affiliateId)
    {
        try
        {
            _logger.LogInformation($"Fetching leagues for affiliate {affiliateId} from microservice");
            // The id goes straight into the path, e.g. affiliateId 7 requests
            // "api/affiliateleagues/affiliate/7".
            var response = await _httpClient.GetAsync($"api/affiliateleagues/affiliate/{affiliateId}");
            response.EnsureSuccessStatusCode();
            var leagues = await response.Content.ReadFromJsonAsync<List<SqliteAffiliateLeague>>();
            return leagues ?? new List<SqliteAffiliateLeague>();
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, $"HTTP error fetching leagues for affiliate {affiliateId}");
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error fetching leagues for affiliate {affiliateId}");
            throw;
        }
    }

    /// <summary>
    /// Get a specific affiliate league by LocalId (Sqlite)
    /// </summary>
    public async Task<SqliteAffiliateLeague?> GetAffiliateLeagueByIdAsync(int leagueId)
    {
        try
        {
            _logger.LogInformation($"Fetching league {leagueId} from microservice");
            var response = await _httpClient.GetAsync($"api/affiliateleagues/{leagueId}");
            // A 404 is read as "no such league" and returns null before EnsureSuccessStatusCode
            // runs, so only other error statuses throw.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }
            response.EnsureSuccessStatusCode();
            var league = await response.Content.ReadFromJsonAsync<SqliteAffiliateLeague>();
            // Can still be null when the body is JSON null, even on a 200 response.
            return league;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error fetching league {leagueId}");
            throw;
        }
    }

    

    

    public async Task<SqliteCurrentSeasonMember?> GetSqliteAffiliateMembersFromSqliteAsync()
    {

        try
        {
            _logger.LogInformation("GetSqliteAffiliateMembersFromSqliteAsync");
            _sqliteAffiliateMemberService.GetSqliteAffiliateMembersFromSqlServerAsync(2, "member@mail.example").ConfigureAwait(false);
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error fetching GetSqliteAffiliateMembersFromSqliteAsync");
            throw;
        }
    }




    public async Task SyncAffiliateLeaguesAsync()
    {
        
        try
        {
            _logger.LogInformation("Triggering affiliate leagues sync via microservice");

            // Sends a POST with no content; the sync itself runs on the server, and only the
            // status code is checked while the response body is ignored.
            var response = await _httpClient.PostAsync("api/affiliateleagues/sync", null);

            response.EnsureSuccessStatusCode();
            _logger.LogInformation("Affiliate leagues sync completed successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error syncing affiliate leagues");
            throw;
        }
    }

    public async Task SyncCurrentSeasonMembersAsync()
    {
        // Nothing here goes over HTTP; exceptions from the sync service reach the caller without
        // being logged by this class.
        await _syncCurrentSeasonMemberService.RecreateAndLoadSqliteCurrentSeasonMembersAsync().ConfigureAwait(false);
    }
}
