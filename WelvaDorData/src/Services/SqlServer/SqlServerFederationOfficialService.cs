/*
 * Fetches, creates and deletes federation officials through a remote HTTP API. Both read methods
 * go through an in-memory cache that keeps a list per fixed key for 15 minutes and calls the fetch
 * delegate only on a miss or expiry. All requests share one Polly policy, which retries with
 * growing delays and logs each retry. The official list, the upsert and the delete send a bearer
 * token from the auth service, while the tech-table admin list is requested without one. Writes
 * return false on failure, except on a timeout, which is thrown.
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
public class SqlServerFederationOfficialService : ISqlServerFederationOfficialService
{
    private readonly HttpClient _http;
    private readonly string _baseUrl;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly IAuthService _authService;
    /// <summary>
    /// Holds the store time and list for each key. Only the keys FederationOfficials and
    /// TechTableAdminOfficials are used, and entries leave only through the no-token eviction or by
    /// being overwritten.
    /// </summary>
    private readonly Dictionary<string, (DateTime, IEnumerable<SqlServerFederationOfficialView>)> _cache = new();
    private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);

    public SqlServerFederationOfficialService(HttpClient http, IConfiguration config, IAuthService authService)
    {
        _http = http;
        _authService = authService;
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.fixtures-api.example/api";

        // Every non-success status, including 400 and 401, is retried, as are HttpRequestException
        // and TaskCanceledException. There are up to 3 retries, after waits of 2s, 4s and 8s.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(3,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryCount, context) =>
                {
                    // Example output: "Retry 2 after 4s delay due to: ServiceUnavailable". For a
                    // thrown exception, its message is shown instead of a status code.
                    Console.WriteLine($"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                });
    }

    private async Task<IEnumerable<SqlServerFederationOfficialView>> GetWithCacheAsync(string cacheKey, Func<Task<IEnumerable<SqlServerFederationOfficialView>>> fetchFunc)
    {
        // An entry counts as fresh only while it is younger than 15 minutes. A stale entry stays
        // until the fetch below overwrites it, and if that fetch throws, the stale entry stays in
        // place.
        if (_cache.TryGetValue(cacheKey, out var cached) && (DateTime.Now - cached.Item1 < _cacheExpiration))
        {
            Console.WriteLine($"Returning cached data for {cacheKey}");
            return cached.Item2;
        }

        var result = await fetchFunc();
        _cache[cacheKey] = (DateTime.Now, result);
        return result;
    }

    public async Task<IEnumerable<SqlServerFederationOfficialView>> GetSqlServerFederationOfficialsFromApiAsync()
    {
        Console.WriteLine($"Entering GetSqlServerFederationOfficialsFromApiAsync");
        bool noToken = false;
        var result = await GetWithCacheAsync("FederationOfficials", async () =>
        {
            string apiUrl = _baseUrl + "/FederationOfficial/GetFederationOfficials";

            try
            {
                var token = await _authService.GetTokenAsync();
                if (string.IsNullOrEmpty(token))
                {
                    Console.WriteLine("[GetSqlServerFederationOfficialsFromApiAsync] Cannot fetch: no active authenticated session.");
                    noToken = true;
                    // The helper stores this empty list, and the noToken flag then removes it
                    // below.
                    return Enumerable.Empty<SqlServerFederationOfficialView>();
                }

                // Created once, outside the policy, so the 60-second limit covers all attempts.
                // With up to 14s spent waiting between retries, later attempts get only the time
                // that remains.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

                var response = await _retryPolicy.ExecuteAsync(async () =>
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, apiUrl);
                    request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    return await _http.SendAsync(request, cts.Token).ConfigureAwait(false);
                }).ConfigureAwait(false);

                // Reached after the retries are used up. The empty list returned here is cached
                // for 15 minutes like a real result, because only the no-token case is evicted.
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"[GetSqlServerFederationOfficialsFromApiAsync] Failed. Status: {response.StatusCode}, Error: {errorContent}");
                    return Enumerable.Empty<SqlServerFederationOfficialView>();
                }

                var body = await response.Content.ReadAsStringAsync();
                var officials = JsonSerializer.Deserialize<IEnumerable<SqlServerFederationOfficialView>>(body);
                return officials ?? Enumerable.Empty<SqlServerFederationOfficialView>();
            }
            catch (TaskCanceledException tex)
            {
                // Cancellation that outlasts the retries becomes a TimeoutException. Any other
                // exception is logged and rethrown, so no new entry is stored.
                Console.WriteLine($"[GetSqlServerFederationOfficialsromApiAsync] Request timed out: {tex.Message}");
                throw new TimeoutException("The server took too long to respond. Please try again later.", tex);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GetSqlServerFederationOfficialsFromApiAsync] Error: {ex}");
                throw;
            }
        });
        if (noToken)
        {
            // Evicts the stored empty list so the next call asks the auth service again.
            _cache.Remove("FederationOfficials");
        }
        return result;
    }

    public async Task<IEnumerable<SqlServerFederationOfficialView>> GetSqlServerTechTableAdminOfficialsFromApiAsync()
    {
        Console.WriteLine($"Entering GetSqlServerTechTableAdminOfficialsFromApiAsync");
        return await GetWithCacheAsync("TechTableAdminOfficials", async () =>
        {
            string apiUrl = _baseUrl + "/TechTableAdminOfficial/GetTechTableAdminOfficials";

            try
            {
                // This request carries no Authorization header, and all attempts share one
                // 60-second token.
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false)
                ).ConfigureAwait(false);

                // Unlike the official list, a final error status throws here and is rethrown by
                // the general catch, so no empty result is cached.
                response.EnsureSuccessStatusCode();

                string body = await response.Content.ReadAsStringAsync();
                var officials = JsonSerializer.Deserialize<IEnumerable<SqlServerFederationOfficialView>>(body);
                return officials ?? Enumerable.Empty<SqlServerFederationOfficialView>();
            }
            catch (TaskCanceledException tex)
            {
                Console.WriteLine($"Request timed out: {tex.Message}");
                throw new TimeoutException("The server took too long to respond. Please try again later.", tex);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                throw;
            }
        });
    }

    public async Task<bool> UpsertOfficialToRemoteAsync(FederationOfficialDto official)
    {
        // Null input returns false before a token is requested.
        if (official == null)
        {
            Console.WriteLine("[UpsertOfficialToRemoteAsync] No official provided.");
            return false;
        }

        var token = await _authService.GetTokenAsync();

        if (string.IsNullOrEmpty(token))
        {
            Console.WriteLine("[UpsertOfficialToRemoteAsync] Cannot upsert: no active authenticated session.");
            return false;
        }

        string apiUrl = _baseUrl + "/FederationOfficial/UpsertFederationOfficials";
        // The single official is sent as a one-element JSON array to the plural upsert endpoint.
        var officialsList = new List<FederationOfficialDto> { official };
        var serializedOfficials = JsonSerializer.Serialize(officialsList);

        try
        {
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                // A fresh 60-second source is made for each attempt, so every try gets the full
                // limit, and the source is disposed when that attempt returns.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var request = new HttpRequestMessage(HttpMethod.Post, apiUrl)
                {
                    Content = new StringContent(serializedOfficials, Encoding.UTF8, "application/json")
                };
                request.Headers.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                return await _http.SendAsync(request, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            // Because 400 and 401 are retried too, any failure status seen here has already gone
            // through all three retries.
            if (response.IsSuccessStatusCode)
            {
                Console.WriteLine($"[UpsertOfficialToRemoteAsync] Successfully upserted official {official.FederationMemberV1Id}");
                return true;
            }

            var errorContent = await response.Content.ReadAsStringAsync();
            Console.WriteLine($"[UpsertOfficialToRemoteAsync] Failed. Status: {response.StatusCode}, Error: {errorContent}");
            return false;
        }
        catch (TaskCanceledException tex)
        {
            // Only timeouts escape as exceptions. Any other error, including an
            // HttpRequestException after the last retry, ends as false.
            Console.WriteLine($"[UpsertOfficialToRemoteAsync] Request timed out: {tex.Message}");
            throw new TimeoutException("The server took too long to respond. Please try again later.", tex);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[UpsertOfficialToRemoteAsync] Error: {ex}");
            return false;
        }
    }

    public async Task<bool> DeleteOfficialFromRemoteAsync(FederationOfficialDto official)
    {
        if (official == null)
        {
            Console.WriteLine("[DeleteOfficialFromRemoteAsync] No official provided.");
            return false;
        }

        var token = await _authService.GetTokenAsync();

        if (string.IsNullOrEmpty(token))
        {
            Console.WriteLine("[DeleteOfficialFromRemoteAsync] Cannot delete: no active authenticated session.");
            return false;
        }

        string apiUrl = _baseUrl + "/FederationOfficial/DeleteFederationOfficial";
        var serializedOfficial = JsonSerializer.Serialize(official, new JsonSerializerOptions
        {
            PropertyNamingPolicy = null // keep PascalCase as-is
        });

        try
        {
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                // The official is sent as a JSON body on the DELETE request; the URL itself does
                // not identify it.
                var request = new HttpRequestMessage(HttpMethod.Delete, apiUrl)
                {
                    Content = new StringContent(serializedOfficial, Encoding.UTF8, "application/json")
                };
                request.Headers.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                return await _http.SendAsync(request, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                // Success is logged by FederationOfficialId, whereas the upsert logs
                // FederationMemberV1Id.
                Console.WriteLine($"[DeleteOfficialFromRemoteAsync] Successfully deleted official FederationOfficialId: {official.FederationOfficialId}");
                return true;
            }

            var errorContent = await response.Content.ReadAsStringAsync();
            // Logs the numeric status and reason phrase, the URL, the exact payload sent and the
            // response body.
            Console.WriteLine(
                $"[DeleteOfficialFromRemoteAsync] Failed." +
                $"\n  Status   : {(int)response.StatusCode} {response.ReasonPhrase}" +
                $"\n  URL      : {apiUrl}" +
                $"\n  Payload  : {serializedOfficial}" +
                $"\n  Response : {errorContent}");
            return false;
        }
        catch (TaskCanceledException tex)
        {
            Console.WriteLine(
                $"[DeleteOfficialFromRemoteAsync] Request timed out after {60}s." +
                $"\n  URL     : {apiUrl}" +
                $"\n  Payload : {serializedOfficial}" +
                $"\n  Message : {tex.Message}");
            // The 60 in the message is a literal. It is not tied to the per-attempt limit set
            // above, so changing one does not change the other.
            throw new TimeoutException("The server took too long to respond. Please try again later.", tex);
        }
        catch (Exception ex)
        {
            Console.WriteLine(
                $"[DeleteOfficialFromRemoteAsync] Unexpected error." +
                $"\n  URL     : {apiUrl}" +
                $"\n  Payload : {serializedOfficial}" +
                $"\n  Error   : {ex}");
            // Failures other than timeouts return false after the payload has been logged.
            return false;
        }
    }
}
