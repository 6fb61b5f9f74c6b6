/*
 * Wraps the affiliate league endpoints of a remote HTTP API. Two GET queries return league lists,
 * and add, update and delete calls send one league at a time. Every request goes through one Polly
 * policy built in the constructor, which retries on 5xx responses, HttpRequestException and
 * TaskCanceledException. The base URL and timeout are read from configuration once, in the
 * constructor. The GET methods fail by throwing, with timeouts turned into TimeoutException; add
 * and update throw on HTTP errors, while delete reports them as false.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using AutoMapper;
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.SqlServer
{
    public class SqlServerAffiliateLeagueService : ISqlServerAffiliateLeagueService
    {

        private readonly HttpClient _http;
        private readonly string _baseUrl;
        /// <summary>
        /// One instance is shared by every request, so all calls get the same retry count and
        /// backoff.
        /// </summary>
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
        private readonly int _timeoutSeconds;
        // Cache with expiration time
        private readonly Dictionary<string, (DateTime Timestamp, IEnumerable<SqlServerAffiliateLeague> Data)> _cache = new();
        private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);

        public SqlServerAffiliateLeagueService(
            HttpClient http,
            IConfiguration config)
        {
            _http = http;
            // Only a null value triggers the fallback URL, so a BaseUrl key that is present but
            // empty is kept as is.
            _baseUrl = config.GetSection("Api")["BaseUrl"]
                       ?? "https://leagues.example/api";
            // A missing or non-integer value gives 60 seconds; a parsed value is used as given for
            // every CancellationTokenSource below.
            _timeoutSeconds = int.TryParse(config.GetSection("Apis")["TimeoutSeconds"], out var seconds) ? seconds : 60;

            // Retries on 5xx results and on network and cancellation exceptions; a 4xx response is
            // returned at once. With retryCount 3 the waits are 2^1, 2^2 and 2^3 seconds, that is
            // 2, 4 and 8, so there are at most four attempts and 14 seconds of waiting. When the
            // retries run out, a 5xx response is handed back to the caller and a handled exception
            // is rethrown.
            _retryPolicy = Policy
                .HandleResult<HttpResponseMessage>(r => (int)r.StatusCode >= 500)
                .Or<HttpRequestException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryAsync(
                    retryCount: 3,
                    sleepDurationProvider: retry => TimeSpan.FromSeconds(Math.Pow(2, retry)),
                    onRetry: (outcome, ts, retry, ctx) =>
                    {
                        // Exception is null for result-based retries, so the status code is
                        // printed instead.
                        Console.WriteLine($"Retry {retry} after {ts.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                    }
                );
        }

        /// <summary>
        /// Returns the stored entry while it is younger than 15 minutes; otherwise it awaits
        /// fetchFunc and overwrites the entry with a new timestamp. For example, an entry stored at
        /// 10:00 is served until just before 10:15. A fetch that throws leaves the old entry
        /// unchanged.
        /// </summary>
        private async Task<IEnumerable<SqlServerAffiliateLeague>> GetWithCacheAsync(
            string cacheKey,
            Func<Task<IEnumerable<SqlServerAffiliateLeague>>> fetchFunc)
        {
            if (_cache.TryGetValue(cacheKey, out var data) && (DateTime.Now - data.Timestamp) < _cacheExpiration)
            {
                Console.WriteLine($"Returning cached data for {cacheKey}");
                return data.Data;
            }

            var freshData = await fetchFunc();
            _cache[cacheKey] = (DateTime.Now, freshData);
            return freshData;
        }


        /// <summary>
        /// Returns the active leagues for one calendar season as a List, which is empty when the
        /// body is the JSON literal null.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateLeague>> GetSqlServerAffiliateLeaguesFromApiAsync(int calendarSeasonId)
        {
            Console.WriteLine("Entering GetSqlServerAffiliateLeaguesFromApiAsync");
            var apiUrl = $"{_baseUrl}/AffiliateLeague/GetActiveAffiliateLeaguesByCalendarFilter" +
                       $"?calendarSeasonId={calendarSeasonId}";
            try
            {
                // The token is created outside the retry delegate, so all attempts share one
                // deadline that starts here.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));

                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http
                          .GetAsync(apiUrl, cts.Token)
                          .ConfigureAwait(false)
                ).ConfigureAwait(false);

                // Throws HttpRequestException after a 4xx response, or after a 5xx response left
                // over from the last retry; the general catch below logs it and rethrows it.
                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync();
                // Math.Min keeps Substring in range for bodies shorter than 1000 characters.
                Console.WriteLine($"[GetSqlServerAffiliateLeaguesFromApiAsync] Sample JSON: {json.Substring(0, Math.Min(json.Length, 1000))}");
                return JsonSerializer.Deserialize<List<SqlServerAffiliateLeague>>(json)
                       ?? new List<SqlServerAffiliateLeague>();
            }
            catch (TaskCanceledException ex)
            {
                // A timeout that outlasts the retries lands here and is rethrown as
                // TimeoutException, with the original exception kept as InnerException.
                Console.WriteLine("Request timed out: " + ex.Message);
                throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }

        }

        /// <summary>
        /// Follows the same flow as the season-only overload, but also filters by affiliate ids and
        /// calls a different endpoint.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateLeague>> GetSqlServerAffiliateLeaguesFromApiAsync(
        IEnumerable<int> associationFederationAffiliateIds,
        int calendarSeasonId)
        {
            Console.WriteLine("Entering GetSqlServerAffiliateLeaguesFromApiAsync");

            // For ids 3, 7 and 12 this gives "3,7,12"; an empty sequence sends an empty parameter
            // value.
            var idList = string.Join(",", associationFederationAffiliateIds);

            var apiUrl = $"{_baseUrl}/AffiliateLeague/GetAffiliateLeaguesByFilter" +
                         $"?associationFederationAffiliateIds={idList}" +
                         $"&calendarSeasonId={calendarSeasonId}";

            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));

                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false)).ConfigureAwait(false);

                response.EnsureSuccessStatusCode();

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // Logs the full URL and up to 2000 characters of the body.
                Console.WriteLine($"[GetSqlServerAffiliateLeaguesFromApiAsync(affiliateIds,season)] URL={apiUrl} Sample JSON: {json.Substring(0, Math.Min(json.Length, 2000))}");
                return JsonSerializer.Deserialize<List<SqlServerAffiliateLeague>>(json)
                       ?? new List<SqlServerAffiliateLeague>();
            }
            catch (TaskCanceledException ex)
            {
                Console.WriteLine("Request timed out: " + ex.Message);
                throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Posts one league and returns true only when the body deserializes with success set to
        /// true; a JSON null body gives false, and a non-success status throws.
        /// </summary>
        public async Task<bool> AddSqlServerAffiliateLeagueAsync(SqlServerAffiliateLeague affiliateLeague)
        {
            var apiUrl = _baseUrl + "/AffiliateLeague/AddAffiliateLeague";

            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                // The token is created inside the delegate, so each attempt gets its own full
                // timeout, unlike in the GET methods.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
                return await _http
                     .PostAsJsonAsync(apiUrl, affiliateLeague, cts.Token)
                     .ConfigureAwait(false);
            })
            .ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // The error body is read and logged before EnsureSuccessStatusCode throws, because
                // the exception it raises does not include the body.
                var text = await response.Content
                                         .ReadAsStringAsync()
                                         .ConfigureAwait(false);
                Console.WriteLine($"AddAffiliateLeague failed: {(int)response.StatusCode} {response.StatusCode} – {text}");
                response.EnsureSuccessStatusCode();
            }

            // now we can safely read our AddAffiliateLeagueResponse
            var wrapper = await response.Content
                                        .ReadFromJsonAsync<AddAffiliateLeagueResponse>()
                                        .ConfigureAwait(false);

            return wrapper?.Success == true;
        }

        /// <summary>
        /// Either returns true or throws. An HTTP error becomes an HttpRequestException that
        /// carries the status code, and a body without success set to true becomes an
        /// InvalidOperationException that includes the raw JSON.
        /// </summary>
        public async Task<bool> UpdateSqlServerAffiliateLeagueAsync(SqlServerAffiliateLeague affiliateLeague)
        {
            // 1) Build the URL for upserting a single league
            var apiUrl = _baseUrl + "/AffiliateLeague/UpdateAffiliateLeagues";

            // 2) Send it through the retry policy
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
                return await _http
                     .PutAsJsonAsync(apiUrl, affiliateLeague, cts.Token)
                     .ConfigureAwait(false);
            })
            .ConfigureAwait(false);

            // 3) If non‐2xx, log + throw
            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content
                                         .ReadAsStringAsync()
                                         .ConfigureAwait(false);
                var errMsg = $"UpsertAffiliateLeagues failed: {(int)response.StatusCode} {response.StatusCode} – {err}";
                Console.WriteLine(errMsg);
                throw new HttpRequestException(errMsg, null, response.StatusCode);
            }

            // 4) Otherwise, grab the JSON and deserialize into your wrapper
            var json = await response.Content
                                     .ReadAsStringAsync()
                                     .ConfigureAwait(false);
            // The body is read as a string first so that the raw text can go into the exception
            // message below.
            var wrapper = JsonSerializer.Deserialize<UpdateAffiliateLeagueResponse>(json);

            // 5) If Success==false, complain
            if (wrapper?.Success != true)
            {
                throw new InvalidOperationException(
                    "UpdateAffiliateLeague endpoint returned success=false. Response: " + json);
            }

            return true;
        }

        /// <summary>
        /// Identifies the league by five key fields sent as query parameters, and reports an HTTP
        /// failure as false instead of throwing. Network errors and timeouts that outlast the
        /// retries still throw.
        /// </summary>
        public async Task<bool> DeleteSqlServerAffiliateLeagueAsync(
     int leagueId,
     int genderId,
     int calendarSeasonId,
     string affiliateLeagueName,
     int associationFederationAffiliateId)
        {
            // DELETE /AffiliateLeague/DeleteAffiliateLeague with the league's key fields as query parameters
            var apiUrl = $"{_baseUrl}/AffiliateLeague/DeleteAffiliateLeague" +
                         $"?leagueId={leagueId}" +
                         $"&genderId={genderId}" +
                         $"&calendarSeasonId={calendarSeasonId}" +
                         $"&affiliateLeagueName={Uri.EscapeDataString(affiliateLeagueName)}" +
                         $"&associationFederationAffiliateId={associationFederationAffiliateId}";

            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
                // Each attempt needs a new HttpRequestMessage, because HttpClient will not send
                // the same message instance twice.
                var request = new HttpRequestMessage(HttpMethod.Delete, apiUrl);
                return await _http.SendAsync(request, cts.Token)
                                  .ConfigureAwait(false);
            }).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"DeleteAffiliateLeague failed: {(int)response.StatusCode} {response.StatusCode} – {body}");
                // A 4xx response, or a 5xx response left after the retries, ends here with its
                // body logged.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Describes the JSON body returned by the add endpoint; JsonPropertyName maps its
        /// camel-case keys.
        /// </summary>
        private sealed record AddAffiliateLeagueResponse(
    [property: JsonPropertyName("success")]
    bool Success,
    [property: JsonPropertyName("affiliateLeagueV1Id")]
    int AffiliateLeagueV1Id
);

        /// <summary>
        /// Only the success flag is read from the update response.
        /// </summary>
        private sealed record UpdateAffiliateLeagueResponse(
            [property: JsonPropertyName("success")]
    bool Success
);
    }
}
