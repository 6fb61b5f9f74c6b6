/*
 * Fetches the tech-table admin official list from the remote API, retrying failed calls and
 * caching the result in memory for each service instance. The public method builds the URL and
 * hands a fetch delegate to GetWithCacheAsync. That delegate runs the GET through the Polly policy
 * and deserializes the JSON body. Only successful fetches are cached, because any exception
 * escapes before the cache write.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Text.Json;

namespace WelvaDor.Data.Services.SqlServer
{
    public class SqlServerTechTableAdminOfficialService : ISqlServerTechTableAdminOfficialService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
        private readonly Dictionary<string, (DateTime LastFetched, IEnumerable<SqlServerFederationOfficialView> Data)> _cache = new();
        private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);
        public SqlServerTechTableAdminOfficialService(HttpClient http, IConfiguration config)
        {
            _http = http;
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.clubofficials.example/api";
            // After the first call, retries non-success responses, HttpRequestException and
            // TaskCanceledException up to 3 times, waiting 2^attempt seconds (2, 4, then 8). That
            // allows at most 4 requests. When the retries run out, the policy returns the last
            // failed response or rethrows the last exception.
            _retryPolicy = Policy
                .HandleResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode)
                .Or<HttpRequestException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryAsync(
                    retryCount: 3,
                    sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                    onRetry: (outcome, timespan, retryCount, context) =>
                    {
                        Console.WriteLine($"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                    });
        }

        private async Task<IEnumerable<SqlServerFederationOfficialView>> GetWithCacheAsync(string cacheKey, Func<Task<IEnumerable<SqlServerFederationOfficialView>>> fetchFunc)
        {
            // Example: an entry fetched at minute 0 is served at minute 14 but refetched at minute
            // 15 or later, because the comparison is strictly less-than.
            if (_cache.TryGetValue(cacheKey, out var cached) && DateTime.Now - cached.LastFetched < _cacheExpiration)
            {
                Console.WriteLine($"Returning cached data for {cacheKey}");
                return cached.Data;
            }

            var data = await fetchFunc();
            _cache[cacheKey] = (DateTime.Now, data);
            return data;
        }

        public async Task<IEnumerable<SqlServerFederationOfficialView>> GetSqlServerTechTableAdminOfficialsFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerTechTableAdminOfficialsFromApiAsync");

            return await GetWithCacheAsync("TechTableAdminOfficials", async () =>
            {
                string apiUrl = $"{_baseUrl}/TechTableAdminOfficial/GetTechTableAdminOfficials";

                try
                {
                    // Created once, so its 60-second window covers every attempt and the waits
                    // between them. Only GetAsync observes it, so once it expires each further
                    // attempt is cancelled at once.
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

                    var response = await _retryPolicy.ExecuteAsync(async () =>
                        await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false))
                        .ConfigureAwait(false);

                    // Throws when every retry ended with a non-success response; that
                    // HttpRequestException reaches the general catch below.
                    response.EnsureSuccessStatusCode();

                    var content = await response.Content.ReadAsStringAsync();
                    // Default serializer options match property names case-sensitively. A JSON
                    // null body yields null, which is replaced by an empty sequence.
                    var sqlServerTechTableAdminOfficials = JsonSerializer.Deserialize<IEnumerable<SqlServerFederationOfficialView>>(content);

                    return sqlServerTechTableAdminOfficials ?? Enumerable.Empty<SqlServerFederationOfficialView>();
                }
                catch (TaskCanceledException ex)
                {
                    Console.WriteLine($"Request timed out: {ex.Message}");
                    throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error: {ex}");
                    throw;
                }
            });
        }
    }
}
