/*
 * Maps locally stored affiliate leagues onto the server model, stamps each one with the acting
 * member id and posts them all in one request to a remote upsert endpoint. Unlike the admin sync,
 * its Polly policy retries only 5xx responses, network errors and cancellations, so a 4xx answer
 * returns false at once. Retries wait 2, 4 and then 8 seconds. Empty input succeeds without any
 * request; a timeout surfaces as TimeoutException and other errors are rethrown.
 */
using System.Text.Json;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_AffiliateLeagueService : ISyncSqliteToSql_AffiliateLeagueService
{
    private readonly HttpClient _http;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly string _baseUrl;

    private readonly Dictionary<string, (DateTime Timestamp, IEnumerable<SqlServerAffiliateLeagueMember> Data)> _cache = new();
    private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);

    public SyncSqliteToSql_AffiliateLeagueService(HttpClient http, IConfiguration config)
    {
        _http = http;
        // Reads Api:BaseUrl from configuration and uses the fixed default URL when it is absent.
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.leaguehub.example/api";

        // A status such as 503 is retried, while 400 or 404 is returned as is and leads to false.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r => (int)r.StatusCode >= 500)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryCount, context) =>
                {
                    Console.WriteLine(
                        $"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                });
    }



    public async Task<bool> SyncUpAffiliateLeaguesBulkAsync(IEnumerable<SqliteAffiliateLeague> affiliateLeagues, int byMemberId)
    {
        // Null input throws here, before the empty check can treat it as nothing to sync.
        ArgumentNullException.ThrowIfNull(affiliateLeagues);

        // This check runs before the member id check, so an empty list with byMemberId 0 still
        // returns true.
        if (!affiliateLeagues.Any())
        {
            return true; // Nothing to sync
        }

        if (byMemberId <= 0)
        {
            throw new ArgumentException("A valid member ID is required to sync affiliate leagues.", nameof(byMemberId));
        }

        var apiUrl = _baseUrl + "/AffiliateLeague/UpsertAffiliateLeagues";

        // ToList builds the payload once, so every retry sends the same objects and the local
        // end-of-year default is computed only once.
        var payload = affiliateLeagues.Select(al => new SqlServerAffiliateLeague
        {
            AffiliateLeagueV1Id = al.AffiliateLeagueV1Id,
            LeagueId = al.LeagueId,
            GenderId = al.GenderId,
            AffiliateLeagueName = al.AffiliateLeagueName,
            AssociationFederationAffiliateId = al.AssociationFederationAffiliateId,
            AffiliateLeagueDateFrom = al.AffiliateLeagueDateFrom,
            // Set to end of year when sending from client
            AffiliatLeagueDateTo = al.AffiliatLeagueDateTo ?? new DateTime(DateTime.Now.Year, 12, 31),
            CalendarSeasonId = al.CalendarSeasonId,
            IsActive = al.IsActive,
            CoachMemberId = al.CoachMemberId,
            ManagerMemberId = al.ManagerMemberId,
            ByMemberId = byMemberId
        }).ToList();

        try
        {
            // One 60 second token covers all attempts and the waits between them.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60)); // adjust timeout as needed

            var result = await _retryPolicy.ExecuteAsync(async () =>
            {
                // Use cancellation token here explicitly
                return await _http.PostAsJsonAsync(apiUrl, payload, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            // A 4xx response, or a 5xx still present after the last retry, gives false here.
            return result.IsSuccessStatusCode;
        }
        catch (TaskCanceledException ex)
        {
            Console.WriteLine("Bulk sync request timed out: " + ex.Message);
            // Wraps the cancellation so callers see a TimeoutException with the original as its
            // inner exception.
            throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Bulk sync error: {ex}");
            // Logs the full exception, then rethrows it with its stack trace intact.
            throw;
        }
    }
    
}
