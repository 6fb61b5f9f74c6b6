/*
 * Reads and writes federation fixtures through a remote HTTP API, sending a bearer token from the
 * auth service with each request. The two read methods pass their fetch logic as a delegate to an
 * in-memory cache helper. That helper returns a stored result younger than 15 minutes, or else
 * runs the delegate and stores what it returns. Every request goes through one shared Polly retry
 * policy. The upsert method skips the cache and reports the outcome as a bool, while the reads let
 * errors reach the caller.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Polly;
using Polly.Retry;
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Extensions.Configuration;

namespace WelvaDor.Data.Services.SqlServer;
public class SqlServerFederationFixtureService : ISqlServerFederationFixtureService
{
    private readonly HttpClient _http;
    private readonly string _baseUrl;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly IAuthService _authService;
    /// <summary>
    /// Maps a cache key to the time it was stored and its fixtures. Single lookups are stored as
    /// one-element arrays so both read paths can share this dictionary. Entries leave only through
    /// ClearCache or the no-token eviction, or are overwritten by a later fetch.
    /// </summary>
    private readonly Dictionary<string, (DateTime, IEnumerable<SqlServerFederationFixture>)> _cache = new();
    private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);

    public SqlServerFederationFixtureService(HttpClient http, IConfiguration config, IAuthService authService)
    {
        _http = http;
        _authService = authService;
        // When the Api:BaseUrl setting is absent, the built-in URL is used, and every endpoint
        // path below is appended to it.
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.fixtures-api.example/api";

        // Retries non-success responses other than 401 and 400, plus HttpRequestException and
        // TaskCanceledException, up to 3 times after the first try. The delays are 2^attempt
        // seconds (2s, 4s, 8s), so a call that keeps failing waits about 14s before the last
        // result or exception comes back. Unauthorized and BadRequest come back on the first
        // attempt.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r =>
                !r.IsSuccessStatusCode &&
                r.StatusCode != System.Net.HttpStatusCode.Unauthorized &&
                r.StatusCode != System.Net.HttpStatusCode.BadRequest)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(3,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryCount, context) => { });
    }

    private async Task<IEnumerable<SqlServerFederationFixture>> GetWithCacheAsync(string cacheKey, Func<Task<IEnumerable<SqlServerFederationFixture>>> fetchFunc)
    {
        // A hit needs a stored entry that is under 15 minutes old. An expired entry is not removed
        // here; the fetch below overwrites it.
        if (_cache.TryGetValue(cacheKey, out var cached) && (DateTime.Now - cached.Item1 < _cacheExpiration))
        {
            Console.WriteLine($"Returning cached data for {cacheKey}");
            return cached.Item2;
        }

        // If the delegate throws, nothing is stored and the exception reaches the caller, so the
        // next call fetches again.
        var result = await fetchFunc();
        _cache[cacheKey] = (DateTime.Now, result);
        return result;
    }

    private async Task<SqlServerFederationFixture> GetWithCacheSingleAsync(string cacheKey, Func<Task<SqlServerFederationFixture>> fetchFunc)
    {
        if (_cache.TryGetValue(cacheKey, out var cached) && (DateTime.Now - cached.Item1 < _cacheExpiration))
        {
            Console.WriteLine($"Returning cached data for {cacheKey}");
            return cached.Item2.FirstOrDefault();
        }

        var result = await fetchFunc();
        // Whatever the delegate returns is stored, including null, and it is wrapped in an array
        // to fit the dictionary's value type.
        _cache[cacheKey] = (DateTime.Now, new[] { result });
        return result;
    }

    public void ClearCache()
    {
        _cache.Clear();
    }

    public async Task<IEnumerable<SqlServerFederationFixture>> GetSqlServerFederationFixturesFromApiAsync(int federationId, int calendarSeasonId)
    {
        Console.WriteLine($"Entering GetSqlServerFederationFixturesFromApiAsync");
        // Example: federationId 7 and calendarSeasonId 3 give the key FederationFixtures_7_3, so
        // each pair of IDs has its own entry.
        var cacheKey = $"FederationFixtures_{federationId}_{calendarSeasonId}";
        // Set inside the delegate when no token is available, so that the empty result can be
        // evicted after the helper has stored it.
        bool noToken = false;
        var result = await GetWithCacheAsync(cacheKey, async () =>
        {
            string apiUrl = $"{_baseUrl}/FederationFixture/GetCurrentSeasonFederationFixtures?federationId={federationId}&calendarSeasonId={calendarSeasonId}";

            try
            {
                // One token source is created before the policy runs, so its 60-second limit
                // counts from here across all attempts and their delays.
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var token = await _authService.GetTokenAsync();
                if (string.IsNullOrWhiteSpace(token))
                {
                    Console.WriteLine("[FederationFixture] No token available.");
                    noToken = true;
                    return Enumerable.Empty<SqlServerFederationFixture>();
                }

                Console.WriteLine("[FederationFixture] GET " + apiUrl);

                var response = await _retryPolicy.ExecuteAsync(() =>
                {
                    // A new request message is built on every attempt, because an
                    // HttpRequestMessage can be sent only once.
                    var request = new HttpRequestMessage(HttpMethod.Get, apiUrl);
                    request.Headers.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    return _http.SendAsync(request, cts.Token);
                }).ConfigureAwait(false);
                // When retries run out, the policy hands back the last response. Its body is
                // logged, then EnsureSuccessStatusCode throws, and the general catch logs the
                // exception and rethrows it, so nothing is cached.
                if (!response.IsSuccessStatusCode)
                {
                    var errorBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    Console.WriteLine($"[FederationFixture] Server error {(int)response.StatusCode}: {errorBody}");
                }
                response.EnsureSuccessStatusCode();
                string body = await response.Content.ReadAsStringAsync();
                var fixtures = JsonSerializer.Deserialize<IEnumerable<SqlServerFederationFixture>>(body); return fixtures ?? Enumerable.Empty<SqlServerFederationFixture>();
            }
            catch (TaskCanceledException tex)
            {
                // Reached when cancellation outlasts the retries, whether from the 60-second token
                // or the client's own timeout. It is rethrown as TimeoutException, with the
                // original as the inner exception.
                Console.WriteLine($"Request timed out: {tex.Message}");
                throw new TimeoutException("The server took too long to respond. Please try again later.", tex);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                throw;
            }
        });
        if (noToken)
        {
            // Removes the empty result the helper just stored, so a later call retries once a
            // token exists instead of serving an empty list for 15 minutes.
            _cache.Remove(cacheKey);
        }
        return result;
    }

    public async Task<SqlServerFederationFixture> GetSqlServerFederationFixtureFromApiAsync(FederationFixtureLookupDto federationFixtureLookupDto)
    {
        Console.WriteLine($"Entering GetSqlServerFederationFixtureFromApiAsync");
        // The key joins the lookup's date-time and both affiliate league IDs. Two lookups that
        // agree on all three share one entry.
        return await GetWithCacheSingleAsync($"FederationFixture_{federationFixtureLookupDto.FixtureDateTime}_{federationFixtureLookupDto.AffiliateLeagueId_Away}_{federationFixtureLookupDto.AffiliateLeagueId_Home}", async () =>
        {
            string apiUrl = _baseUrl + "/FederationFixture/GetFederationFixture";
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

            var json = JsonSerializer.Serialize(federationFixtureLookupDto);
            var token = await _authService.GetTokenAsync();
            // With no token, the delegate returns null, and the helper stores that null under this
            // key like any other result.
            if (string.IsNullOrWhiteSpace(token))
            {
                Console.WriteLine("[FederationFixture] No token available.");
                return null;
            }

            Console.WriteLine("[FederationFixture] POST " + apiUrl);

            var response = await _retryPolicy.ExecuteAsync(() =>
            {
                var request = new HttpRequestMessage(HttpMethod.Post, apiUrl) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                return _http.SendAsync(request, cts.Token);
            }).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[FederationFixture] Server error {(int)response.StatusCode}: {body}");
            }

            response.EnsureSuccessStatusCode();
            var stringResponse = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<SqlServerFederationFixture>(stringResponse);
        });
    }

    public async Task<bool> UpsertSqlServerFederationFixturesAsync(IEnumerable<SqlServerFederationFixture> federationFixtures)
    {
        // Null or empty input returns false before any token request or HTTP call.
        if (federationFixtures == null || !federationFixtures.Any())
        {
            Console.WriteLine("No federation fixtures provided to upsert");
            return false;
        }

        var token = await _authService.GetTokenAsync();

        if (string.IsNullOrEmpty(token))
        {
            Console.WriteLine("Cannot upsert federation fixtures: no active authenticated session.");
            return false;
        }

        string apiUrl = _baseUrl + "/FederationFixture/UpsertFederationFixtures";
        var serializedFixtures = JsonSerializer.Serialize(federationFixtures);

        try
        {
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                // Each attempt gets its own 60-second source, disposed when that attempt finishes,
                // so here the limit applies per attempt.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var request = new HttpRequestMessage(HttpMethod.Post, apiUrl)
                {
                    Content = new StringContent(serializedFixtures, Encoding.UTF8, "application/json")
                };
                request.Headers.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                return await _http.SendAsync(request, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            // A 400 or 401 arrives here after the first attempt. Other error statuses arrive only
            // after all retries are used.
            if (response.IsSuccessStatusCode)
            {
                Console.WriteLine($"Successfully upserted {federationFixtures.Count()} federation fixtures");
                return true;
            }

            var errorContent = await response.Content.ReadAsStringAsync();
            Console.WriteLine($"Failed to upsert federation fixtures. Status: {response.StatusCode}, Error: {errorContent}");
            return false;

        }
        catch (TaskCanceledException tex)
        {
            // Timeouts escape as TimeoutException. Every other exception, including an
            // HttpRequestException left after the retries, is logged and reported as false.
            Console.WriteLine($"Request timed out while upserting federation fixtures: {tex.Message}");
            throw new TimeoutException("The server took too long to respond. Please try again later.", tex);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error upserting federation fixtures to SQL Server: {ex}");
            return false;
        }
    }
}
