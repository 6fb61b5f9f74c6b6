/*
 * Reads card offences from the configured API, retrying transient failures with exponential
 * back-off and caching the result in memory for 15 minutes. The public method passes a fetch
 * delegate to the cache helper, which runs it only when no fresh entry exists. Errors from the
 * delegate reach the caller and are not cached.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Net;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.SqlServer
{
    public class SqlServerCardOffenceService : ISqlServerCardOffenceService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;
        /// <summary>
        /// Holds keyed entries of store time and data; entries are overwritten on refresh and never
        /// removed.
        /// </summary>
        private readonly Dictionary<string, (DateTime CachedTime, IEnumerable<SqlServerCardOffence> Data)> _cache = new();
        private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;

        public SqlServerCardOffenceService(HttpClient http, IConfiguration config)
        {
            _http = http;
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.leaguehub.example/api";
            
            // Retries non-success responses except 404, 401 and 400, plus request exceptions and
            // cancellations. Up to 3 retries follow the first attempt, waiting 2, 4 and 8 seconds,
            // so at most 4 requests are sent.
            _retryPolicy = Policy.HandleResult<HttpResponseMessage>(r => 
                    !r.IsSuccessStatusCode && 
                    r.StatusCode != HttpStatusCode.NotFound &&
                    r.StatusCode != HttpStatusCode.Unauthorized &&
                    r.StatusCode != HttpStatusCode.BadRequest)
                .Or<HttpRequestException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryAsync(
                    3,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                    onRetry: (outcome, timespan, retryCount, context) => 
                    {
                        Console.WriteLine($"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                    });
        }

        private async Task<IEnumerable<SqlServerCardOffence>> GetWithCacheAsync(string cacheKey, Func<Task<IEnumerable<SqlServerCardOffence>>> fetchFunc)
        {
            // An entry is fresh while it is under 15 minutes old: stored at minute 0, it is served
            // until just before minute 15. Empty results are cached too.
            if (_cache.TryGetValue(cacheKey, out var cachedData) && 
                DateTime.Now - cachedData.CachedTime < _cacheExpiration)
            {
                return cachedData.Data;
            }

            var data = await fetchFunc();
            _cache[cacheKey] = (DateTime.Now, data);
            return data;
        }

        public async Task<IEnumerable<SqlServerCardOffence>> GetSqlServerCardOffencesFromApiAsync()
        {
            return await GetWithCacheAsync("CardOffences", async () =>
            {
                var apiUrl = $"{_baseUrl}/CardOffence/GetCardOffences";
                try
                {
                    // One 60-second token is shared by all attempts, so it bounds their combined
                    // request time rather than each attempt.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                    var response = await _retryPolicy.ExecuteAsync(async () => 
                        await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false)).ConfigureAwait(false);

                    // For 404, 401 or 400, or after the last retry, a non-success response throws
                    // HttpRequestException here.
                    response.EnsureSuccessStatusCode();

                    var content = await response.Content.ReadAsStringAsync();
                    var result = System.Text.Json.JsonSerializer.Deserialize<IEnumerable<SqlServerCardOffence>>(content);
                    return result ?? Enumerable.Empty<SqlServerCardOffence>();
                }
                catch (TaskCanceledException ex)
                {
                    // A cancellation, including the 60-second token firing, is rethrown as
                    // TimeoutException with the original as its inner exception.
                    throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }
    }
}
