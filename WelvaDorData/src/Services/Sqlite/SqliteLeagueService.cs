/*
 * Supplies leagues from three sources. LoadSqliteLeaguesFromSqlServerAsync syncs the local SQLite
 * table from the server service through the generic CRUD sync and a mapper. GetSqliteLeaguesAsync
 * calls the HTTP API directly, and GetSqliteLeaguesFromSqliteAsync reads the local table only. The
 * HTTP path builds the URL from the configured base, sends the GET through a retry policy under a
 * 60-second cancellation token, and deserializes the JSON body into local league objects.
 */
namespace WelvaDor.Data.Services.Sqlite
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using WelvaDor.Data.Models.Sqlite;
    using WelvaDor.Data.Services.Sqlite.Interface;
    using WelvaDor.Data.Services.SqlServer.Interface;
    using Microsoft.Extensions.Configuration;
    using Polly;
    using Polly.Retry;

    public class SqliteLeagueService : ISqliteLeagueService
    {
        private SqliteCrudService<SqliteLeague> _sqliteCrudService;
        private MapperService _mapperService;
        private readonly ISqlServerLeagueService _sqlServerLeagueService;
        private readonly HttpClient _http;
        private readonly string _baseUrl;
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
        private readonly Dictionary<string, (DateTime CachedAt, IEnumerable<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateLeagueMember> Data)> _cache;
        private readonly TimeSpan _cacheExpiration;

        public SqliteLeagueService(
         ISqlServerLeagueService sqlServerLeagueService,
         SqliteCrudService<SqliteLeague> sqliteCrudService,
         MapperService mapperService,
         HttpClient http,
         IConfiguration config)
        {
            _sqliteCrudService = sqliteCrudService;
            _mapperService = mapperService;
            _sqlServerLeagueService = sqlServerLeagueService;
            _http = http;
            // Reads the Api:BaseUrl setting and uses a fixed fallback address when the setting is
            // missing.
            _baseUrl = config.GetSection("Api")["BaseUrl"]
                       ?? "https://www.league-portal.example/api";
            // Retries failed status codes, HttpRequestException and TaskCanceledException up to 3
            // times, waiting 2^attempt seconds: 2s, 4s, then 8s. That is at most four requests and
            // 14s of waiting in total.
            _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: retryAttempt =>
                    TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryCount, context) =>
                {
                    // When the retry was caused by a status code rather than an exception,
                    // outcome.Exception is null, so the log shows the status code instead.
                    Console.WriteLine(
                        $"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}"
                    );
                });
            _cache = new Dictionary<string, (DateTime, IEnumerable<WelvaDor.Data.Models.SqlServer.SqlServerAffiliateLeagueMember>)>();
            _cacheExpiration = TimeSpan.FromMinutes(15);
        }

        public async Task<IEnumerable<SqliteLeague>> LoadSqliteLeaguesFromSqlServerAsync()
        {
            var sqlServerDatas = await _sqlServerLeagueService
                .GetSqlServerLeaguesFromApiAsync()
                .ConfigureAwait(false);

            var result = await _sqliteCrudService
                .SyncSqliteFromSqlServerAsync(
                    sqlServerDatas,
                    s => _mapperService.MapSqlToSqliteLeague(s)
                )
                .ConfigureAwait(false);

            return result;
        }

        public async Task<IEnumerable<SqliteLeague>> GetSqliteLeaguesAsync()
        {
            Console.WriteLine("Entering GetSqliteLeaguesAsync");
            string apiUrl = $"{_baseUrl}/League/GetLeagues";
            try
            {
                // One token covers every attempt, so the 60 seconds include the back-off waits.
                // Once the token expires, each remaining GetAsync throws TaskCanceledException
                // straight away until the retries run out.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var response = await _retryPolicy.ExecuteAsync(async () =>
                {
                    return await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false);
                }).ConfigureAwait(false);

                // After the last retry the policy returns a failed response instead of throwing;
                // this line turns it into an HttpRequestException, which the general catch below
                // logs and rethrows.
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync();
                // Deserialization uses default options, so property names must match exactly in
                // case. A JSON literal null becomes an empty list.
                return JsonSerializer.Deserialize<List<SqliteLeague>>(json) ?? new List<SqliteLeague>();
            }
            catch (TaskCanceledException ex)
            {
                Console.WriteLine("Request timed out: " + ex.Message);
                // Replaces the cancellation with a TimeoutException for callers and keeps the
                // original exception as the inner exception.
                throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }

        public async Task<IEnumerable<SqliteLeague>> GetSqliteLeaguesFromSqliteAsync()
        {
            // Returns local rows only; no network call is made.
            var result = await _sqliteCrudService
                .GetAllAsync()
                .ConfigureAwait(false);
            return result;
        }
    }
}
