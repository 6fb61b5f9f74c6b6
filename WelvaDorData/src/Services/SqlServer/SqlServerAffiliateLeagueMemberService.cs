/*
 * Wraps a remote league-member HTTP API. Each public method builds a URL from the configured base
 * address, sends the request through one shared retry policy, and maps the reply to model objects,
 * a bool or a nullable id. On an unsuccessful status the collection reads return an empty result
 * or throw, and the add, upsert and delete calls log the status and body and return false. Only
 * the by-admin lookup goes through the in-memory cache, which keys results by season and sorted
 * ids and keeps them for fifteen minutes. Timeouts come from a per-call CancellationTokenSource,
 * and most reads turn the resulting TaskCanceledException into a TimeoutException.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace WelvaDor.Data.Services.SqlServer
{
    public class SqlServerAffiliateLeagueMemberService : ISqlServerAffiliateLeagueMemberService
    {
        /// <summary>
        /// Injected client shared by every call; the service neither creates nor disposes it.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// Prefix for every endpoint URL; paths are appended with a leading slash, so a base ending
        /// in "/" would produce a double slash.
        /// </summary>
        private readonly string _baseUrl;
        /// <summary>
        /// Built once in the constructor and shared by every request method, so all calls see the
        /// same retry rules and delays.
        /// </summary>
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
        /// <summary>
        /// Maps a cache key to the time it was stored and the result list; entries are only ever
        /// overwritten, never removed.
        /// </summary>
        private readonly Dictionary<string, (DateTime, IEnumerable<SqlServerAffiliateLeagueMember>)> _cache = new();
        /// <summary>
        /// An entry older than this is refetched on the next lookup with the same key.
        /// </summary>
        private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);
        public SqlServerAffiliateLeagueMemberService(HttpClient http, IConfiguration config)
        {
            _http = http;
            // Reads the "BaseUrl" value under the "Api" section and falls back to a fixed address
            // when it is missing.
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.league-api.example/api";
            // Retries on any unsuccessful status except 404, 401 and 400, and on
            // HttpRequestException or TaskCanceledException. Waits are 2^attempt seconds, so 2, 4
            // and 8 s, giving at most four tries and 14 s of waiting. When the tries run out, a
            // handled response is returned as is, while a handled exception is rethrown.
            _retryPolicy = Policy
                    .HandleResult<HttpResponseMessage>(r =>
                        !r.IsSuccessStatusCode &&
                        r.StatusCode != HttpStatusCode.NotFound &&
                        r.StatusCode != HttpStatusCode.Unauthorized &&
                        r.StatusCode != HttpStatusCode.BadRequest)
                    .Or<HttpRequestException>()
                    .Or<TaskCanceledException>()
                    .WaitAndRetryAsync(
                        retryCount: 3,
                        sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                        onRetry: (outcome, timespan, retryCount, context) =>
                        {
                            // On retry, logs the exception message or, when there is none, the
                            // status code of the failed response.
                            Console.WriteLine($"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                        });
        }
        /// <summary>
        /// Returns the stored list while it is younger than fifteen minutes, otherwise awaits
        /// fetchFunc and stores its result with the current time. Empty results are cached like any
        /// other. If fetchFunc throws, nothing is stored and the old entry stays. The check and the
        /// store are separate steps, so two concurrent misses can both fetch.
        /// </summary>
        private async Task<IEnumerable<SqlServerAffiliateLeagueMember>> GetWithCacheAsync(string cacheKey, Func<Task<IEnumerable<SqlServerAffiliateLeagueMember>>> fetchFunc)
        {
            // Check cache
            if (_cache.TryGetValue(cacheKey, out var cached) && (DateTime.Now - cached.Item1) < _cacheExpiration)
            {
                return cached.Item2;
            }

            // Fetch fresh data
            var result = await fetchFunc();
            _cache[cacheKey] = (DateTime.Now, result);
            return result;
        }

        /// <summary>
        /// Cached lookup of members for one or more affiliate admins in a season. For ids [7, 3]
        /// and season 12 the query is
        /// "calendarSeasonId=12&amp;adminAffiliateIds=7&amp;adminAffiliateIds=3". The cache key is
        /// "AffiliateLeagueMembersByAffiliateAdmin_12_3_7", so [3, 7] hits the same entry.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateLeagueMember>> GetSqlServerAffiliateLeagueMembersByAffiliateAdminFromApiAsync(IEnumerable<int> affiliateAdminIds, int calendarSeasonId)
        {
            // Materializes the ids once. A null argument becomes an empty list, so it fails the
            // check below with ArgumentException.
            var ids = affiliateAdminIds?.ToList() ?? new List<int>();
            if (ids.Count == 0)
                throw new ArgumentException("affiliateAdminIds cannot be empty");
            if (calendarSeasonId <= 0)
                throw new ArgumentException("calendarSeasonId must be greater than 0");

            // Build query parameters
            var queryParams = new List<string> { $"calendarSeasonId={calendarSeasonId}" };
            queryParams.AddRange(ids.Select(id => $"adminAffiliateIds={id}"));

            // The ids are sorted only for the key, so callers passing the same set in any order
            // share a cache entry. Duplicate ids still change the key.
            var cacheKey = $"AffiliateLeagueMembersByAffiliateAdmin_{calendarSeasonId}_{string.Join("_", ids.OrderBy(x => x))}";
            return await GetWithCacheAsync(cacheKey, async () =>
            {
                var url = $"{_baseUrl}/AffiliateLeagueMember/GetAffiliateLeagueMembersByAffiliateAdmin?" +
                         string.Join("&", queryParams);

                try
                {
                    // The token is created outside the retry lambda, so its 60 s covers all
                    // attempts and the waits between them. Once it fires, every later attempt is
                    // cancelled at once.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                    var response = await _retryPolicy.ExecuteAsync(async () =>
                        await _http.GetAsync(url, cts.Token).ConfigureAwait(false)
                    ).ConfigureAwait(false);

                    // A 404 is not retried by the policy and becomes an empty result here, which
                    // is then cached.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                        return Array.Empty<SqlServerAffiliateLeagueMember>();

                    if (!response.IsSuccessStatusCode)
                    {
                        // For other failures left after the retries, the body is read, then
                        // EnsureSuccessStatusCode throws HttpRequestException, so no cache entry
                        // is written.
                        await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        response.EnsureSuccessStatusCode();
                    }

                    // ReadFromJsonAsync uses web serializer defaults, which match property names
                    // case-insensitively. A JSON null body yields an empty array.
                    return await response.Content.ReadFromJsonAsync<IEnumerable<SqlServerAffiliateLeagueMember>>().ConfigureAwait(false)
                           ?? Array.Empty<SqlServerAffiliateLeagueMember>();
                }
                catch (TaskCanceledException tce)
                {
                    // Cancellation from the token, or an HttpClient timeout surfacing as
                    // TaskCanceledException after retries, is reported as TimeoutException.
                    throw new TimeoutException("The server took too long to respond. Please try again later.", tce);
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }


        /// <summary>
        /// Uncached fetch of every member in a season, with a 180 s budget across all attempts.
        /// Unlike the by-admin lookup, a 404 here throws instead of returning empty.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateLeagueMember>> GetSqlServerAffiliateLeagueMembersByCalendarSeasonIdFromApiAsync(int calendarSeasonId)
        {
            Console.WriteLine("Entering GetSqlServerAffiliateLeagueMembersByCalendarSeasonIdFromApiAsync");
            var apiUrl = $"{_baseUrl}/AffiliateLeagueMember/GetAffiliateLeagueMembersByCalendarSeasonId?" +
                         $"calendarSeasonId={calendarSeasonId}";

            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(180));
                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false)
                ).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();
                // JsonSerializer.Deserialize with no options uses the default settings, which
                // match property names case-sensitively, unlike the ReadFromJsonAsync calls
                // elsewhere.
                return JsonSerializer.Deserialize<List<SqlServerAffiliateLeagueMember>>(content) ?? new List<SqlServerAffiliateLeagueMember>();
            }
            catch (TaskCanceledException tce)
            {
                // Logs the timeout, then rethrows it as TimeoutException; other exceptions are
                // logged in full and rethrown unchanged.
                Console.WriteLine($"Request timed out: {tce.Message}");
                throw new TimeoutException("The server took too long to respond. Please try again later.", tce);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                throw;
            }
        }

        /// <summary>
        /// Members of one affiliate league. A 404 is not retried and throws HttpRequestException,
        /// so the caller can fall back to its local rows.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateLeagueMemberView>> GetSqlServerAffiliateLeagueMembersFromApiAsync(int affiliateLeagueV1Id)
        {
            // The id is an int, so it needs no escaping in the query.
            var apiUrl = $"{_baseUrl}/AffiliateLeagueMember/GetAffiliateLeagueMembers?affiliateLeagueV1Id={affiliateLeagueV1Id}";
            try
            {
                // One 60 s token spans all retry attempts, as in the other reads.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false)
                ).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                // A JSON null body becomes an empty array. Any exception other than cancellation,
                // including the HttpRequestException from a failed status, reaches the caller
                // unchanged.
                return await response.Content.ReadFromJsonAsync<IEnumerable<SqlServerAffiliateLeagueMemberView>>().ConfigureAwait(false)
                       ?? Array.Empty<SqlServerAffiliateLeagueMemberView>();
            }
            catch (TaskCanceledException tce)
            {
                throw new TimeoutException("The server took too long to respond. Please try again later.", tce);
            }
        }

        #region  Existing Methods
        /// <summary>
        /// Builds the same endpoint and query shape as the cached by-admin lookup, sending each id
        /// as adminAffiliateIds, but bypasses the cache. A 404 yields an empty result and other
        /// failures throw HttpRequestException.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateLeagueMember>> GetSqlServerAffiliateLeagueMembersFromApiAsync(
            IEnumerable<int> affiliateLeagueV1Ids,
            int calendarSeasonId)
        {
            // Rejects both null and empty input before any request is sent.
            if (affiliateLeagueV1Ids == null || !affiliateLeagueV1Ids.Any())
                throw new ArgumentException("affiliateLeagueV1Ids cannot be empty");
            if (calendarSeasonId <= 0)
                throw new ArgumentException("calendarSeasonId must be greater than 0");


            // Build query parameters based on input
            var queryParams = $"calendarSeasonId={calendarSeasonId}&";
            queryParams += string.Join("&", affiliateLeagueV1Ids.Select(id => $"adminAffiliateIds={id}"));

            var url = $"{_baseUrl}/AffiliateLeagueMember/GetAffiliateLeagueMembersByAffiliateAdmin?" + queryParams;

            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http.GetAsync(url, cts.Token).ConfigureAwait(false)
                ).ConfigureAwait(false);

                if (response.StatusCode == HttpStatusCode.NotFound)
                    return Array.Empty<SqlServerAffiliateLeagueMember>();

                response.EnsureSuccessStatusCode();

                return await response.Content.ReadFromJsonAsync<IEnumerable<SqlServerAffiliateLeagueMember>>().ConfigureAwait(false)
                    ?? Array.Empty<SqlServerAffiliateLeagueMember>();
            }
            catch (TaskCanceledException tce)
            {
                throw new TimeoutException("The server took too long to respond. Please try again later.", tce);
            }
            catch
            {
                throw;
            }
        }

        // **ADD**
        public async Task<bool> AddSqlServerAffiliateLeagueMemberAsync(SqlServerAffiliateLeagueMember member)
        {
            // Single-member insert; returns true only when the API answers with "success": true.
            var apiUrl = _baseUrl + "/AffiliateLeagueMember/AddAffiliateLeagueMember";
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                // Here the token is created inside the lambda, so each attempt gets its own 60 s.
                // A timeout is retried and, once tries run out, propagates as
                // TaskCanceledException rather than TimeoutException.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                return await _http.PostAsJsonAsync(apiUrl, member, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            // After retries, or at once for 400, 401 or 404, logs the numeric and named status
            // with the body and returns false instead of throwing.
            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"AddAffiliateLeagueMember failed: {(int)response.StatusCode} {response.StatusCode} – {errorContent}");
                return false;
            }

            var result = await response.Content.ReadFromJsonAsync<AddAffiliateLeagueMemberResponse>().ConfigureAwait(false);
            // A missing "success" property deserializes as false, and a JSON null body gives a
            // null record; both yield false.
            return result?.Success ?? false;
        }
        /// <summary>
        /// Reply shape for single and bulk inserts; only the "success" flag is read.
        /// </summary>
        private sealed record AddAffiliateLeagueMemberResponse(
            [property: JsonPropertyName("success")] bool Success
        );

        /// <summary>
        /// Returns a fixed HTML body with fullName inserted into the heading as given.
        /// </summary>
        private static string BuildWelcomeEmail(string fullName) =>
    "<html>\r\n  <body style=\"font-family: sans-serif;\">\r\n    <h2>Welcome, " + fullName + "!</h2>\r\n    <p>You have been successfully added to a league on <strong>Almetor</strong>.</p>\r\n    <p>Log in to the Almetor app to view your league details.</p>\r\n    <br/>\r\n    <p>Regards,<br/>The Almetor Team</p>\r\n  </body>\r\n</html>";
        // **ADD MANY**
        public async Task<bool> AddSqlServerAffiliateLeagueMembersAsync(
            IEnumerable<SqlServerAffiliateLeagueMember> members)
        {
            // Bulk insert. The list is sent wrapped in an object under one property, so the API
            // receives an object, not a bare array.
            var apiUrl = _baseUrl + "/AffiliateLeagueMember/AddAffiliateLeagueMembers";

            // materialize once
            var memberList = members.ToList();

            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                // wrap into an anonymous object with member list in “Members”
                var body = new { Members = memberList };
                return await _http.PostAsJsonAsync(apiUrl, body, cts.Token);
            }).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"AddAffiliateLeagueMembers failed: {(int)response.StatusCode} {response.StatusCode} – {err}");
                return false;
            }

            var result = await response.Content
                                       .ReadFromJsonAsync<AddAffiliateLeagueMemberResponse>()
                                       .ConfigureAwait(false);

            // True only when the reply parsed and its flag is true; a null reply counts as a
            // failure.
            bool inserted = result?.Success == true;

            if (inserted)
            {
                foreach (var m in memberList.Where(m => !string.IsNullOrWhiteSpace(m.Email)))
                {
                }
            }

            return inserted;
        }

        // **UPSERT MANY**
        public async Task<bool> UpsertSqlServerAffiliateLeagueMembersAsync(
            IEnumerable<SqlServerAffiliateLeagueMember> members)
        {
            // Bulk upsert that posts a bare JSON array of trimmed member objects.
            var apiUrl = _baseUrl + "/AffiliateLeagueMember/UpsertAffiliateLeagueMembers";

            // Materialized so each retry serializes the same snapshot instead of enumerating the
            // caller's sequence again.
            var payloadList = members.ToList();

            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

                // Select is deferred, so the nine listed properties are projected anew for each
                // attempt while the JSON is written. Other member properties, such as Email, are
                // not sent.
                var requestItems = payloadList.Select(m => new
                {
                    m.AffiliateLeagueV1Id,
                    m.AffiliateMemberV1Id,
                    m.AffiliateLeagueMemberDateFrom,
                    m.AffiliateLeagueMemberDateTo,
                    m.CalendarSeasonId,
                    m.IsCaptain,
                    m.IsViceCaptain,
                    m.PlayerNumber,
                    m.IsActive
                });

                return await _http.PostAsJsonAsync(apiUrl, requestItems, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"UpsertAffiliateLeagueMembers failed: {(int)response.StatusCode} {response.StatusCode} – {err}");
                return false;
            }

            var result = await response.Content
                                       .ReadFromJsonAsync<UpsertAffiliateLeagueMembersResponse>()
                                       .ConfigureAwait(false);

            // Same rule as the inserts: only an explicit true in the reply returns true.
            return result?.Success ?? false;
        }
        private sealed record UpsertAffiliateLeagueMembersResponse(
            [property: JsonPropertyName("success")] bool Success
        );

        // **DELETE** by composite key
        public async Task<bool> DeleteSqlServerAffiliateLeagueMemberAsync(
            int affiliateLeagueV1Id,
            int affiliateMemberV1Id,
            int calendarSeasonId)
        {
            // Build query string parameters and append to URL
            var apiUrl =
                $"{_baseUrl}/AffiliateLeagueMember/DeleteAffiliateLeagueMemberByProperties" +
                $"?affiliateLeagueV1Id={affiliateLeagueV1Id}" +
                $"&affiliateMemberV1Id={affiliateMemberV1Id}" +
                $"&calendarSeasonId={calendarSeasonId}";

            // The composite key travels in the query string; all three values are ints, so no
            // escaping is needed.
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));

                // No request body needed since params are in URL
                var request = new HttpRequestMessage(HttpMethod.Delete, apiUrl);
                // The request message is built inside the lambda because HttpClient will not send
                // the same HttpRequestMessage twice, so each retry needs a fresh one.
                return await _http.SendAsync(request, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"DeleteAffiliateLeagueMember failed: {(int)response.StatusCode} {response.StatusCode} – {errorContent}");
                return false;
            }

            var result = await response.Content
                                       .ReadFromJsonAsync<DeleteAffiliateLeagueMemberResponse>()
                                       .ConfigureAwait(false);

            return result?.Success ?? false;
        }



        /// <summary>
        /// The "message" field is deserialized but the delete method reads only "success".
        /// </summary>
        private sealed record DeleteAffiliateLeagueMemberResponse(
            [property: JsonPropertyName("success")] bool Success,
            [property: JsonPropertyName("message")] string Message
        );

        /// <summary>
        /// Looks up one league id from its identifying fields. It never throws: any unsuccessful
        /// status, exception or timeout yields null.
        /// </summary>
        public async Task<int?> GetAffiliateLeagueV1IdAsync(int leagueId, int genderId, int associationFederationAffiliateId, int calendarSeasonId, string affiliateLeagueName)
        {
            // The name is escaped and null becomes an empty string. For example, "A & B" is sent
            // as "A%20%26%20B", so spaces and ampersands cannot break the query.
            var apiUrl = $"{_baseUrl}/AffiliateLeague/GetAffiliateLeagueV1Id" +
                        $"?leagueId={leagueId}" +
                        $"&genderId={genderId}" +
                        $"&associationFederationAffiliateId={associationFederationAffiliateId}" +
                        $"&calendarSeasonId={calendarSeasonId}" +
                        $"&affiliateLeagueName={Uri.EscapeDataString(affiliateLeagueName ?? string.Empty)}";

            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false)
                ).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                // A JSON null body also yields null, so callers cannot tell "not found" from a
                // failed call.
                return await response.Content.ReadFromJsonAsync<int?>().ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
        #region  New methods **EXTENSIONS***
        /// <summary>
        /// Members for an affiliate, gender and season. A 404 gives an empty result, other failures
        /// throw HttpRequestException, and a timeout becomes TimeoutException, with no caching.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateLeagueMemberView>> GetAffiliateLeagueMembersByAffiliateAndGenderAsync(int associationFederationAffiliateId, int genderId, int calendarSeasonId)
        {
            var apiUrl = $"{_baseUrl}/AffiliateLeagueMember/GetMembersByAffiliateAndGender" +
                        $"?associationFederationAffiliateId={associationFederationAffiliateId}" +
                        $"&genderId={genderId}" +
                        $"&calendarSeasonId={calendarSeasonId}";

            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false)
                ).ConfigureAwait(false);

                if (response.StatusCode == HttpStatusCode.NotFound)
                    return Array.Empty<SqlServerAffiliateLeagueMemberView>();

                if (!response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    response.EnsureSuccessStatusCode();
                }

                return await response.Content.ReadFromJsonAsync<IEnumerable<SqlServerAffiliateLeagueMemberView>>().ConfigureAwait(false)
                       ?? Array.Empty<SqlServerAffiliateLeagueMemberView>();
            }
            catch (TaskCanceledException tce)
            {
                throw new TimeoutException("The server took too long to respond. Please try again later.", tce);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Moves a member to another league, or sends null for newAffiliateLeagueV1Id when no
        /// league is given. It returns false on any unsuccessful status or exception, never
        /// throwing, and writes no log.
        /// </summary>
        public async Task<bool> UpdateMemberLeagueAssignmentAsync(int memberId, int? newAffiliateLeagueV1Id, int associationFederationAffiliateId, int genderId, int calendarSeasonId)
        {
            var apiUrl = $"{_baseUrl}/AffiliateLeagueMember/UpdateMemberLeagueAssignment";
            // The anonymous type takes its property names from the variables, which are already
            // camel case, so the JSON keys match them exactly.
            var payload = new
            {
                memberId,
                newAffiliateLeagueV1Id,
                associationFederationAffiliateId,
                genderId,
                calendarSeasonId
            };

            try
            {
                // One 60 s token covers all attempts. A timeout ends in the catch below and
                // returns false.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                var response = await _retryPolicy.ExecuteAsync(async () =>
                    await _http.PostAsJsonAsync(apiUrl, payload, cts.Token).ConfigureAwait(false)
                ).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return false;
                }

                var result = await response.Content.ReadFromJsonAsync<UpdateMemberLeagueResponse>().ConfigureAwait(false);
                // True only when the reply's "success" is true; "message" is parsed but not used.
                return result?.Success ?? false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // A record to deserialize the API's JSON response
        private sealed record UpdateMemberLeagueResponse(
            [property: System.Text.Json.Serialization.JsonPropertyName("success")] bool Success,
            [property: System.Text.Json.Serialization.JsonPropertyName("message")] string? Message
        );
        #endregion
    }
}
