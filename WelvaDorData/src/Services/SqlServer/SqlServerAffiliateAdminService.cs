/*
 * Reads and writes affiliate admin records through a remote JSON-over-HTTP API, using one shared
 * HttpClient for every call. The parameterless lookup first asks the local SQLite calendar season
 * service for the current season and posts that season's id. Three of the lookups take a bearer
 * token from the token store and set it on the client's default headers, where it stays for every
 * later request on that client, including add and delete. Every method catches exceptions and logs
 * them to the console, then returns an empty list or false, so callers cannot tell a failure from
 * an empty result.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.AuthServices;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using System.Text;
using System.Text.Json;

namespace WelvaDor.Data.Services.SqlServer
{
    /// <summary>
    /// Each request gets its own timeout token built from the client's timeout, and every call is a
    /// POST with a JSON body except delete, which sends its keys in the query string.
    /// </summary>
    public class SqlServerAffiliateAdminService : ISqlServerAffiliateAdminService
    {
        /// <summary>
        /// Shared client, so headers set on DefaultRequestHeaders here outlive the call that set
        /// them.
        /// </summary>
        private readonly HttpClient _http;
        private readonly string _baseUrl;
        /// <summary>
        /// Copied from the client so each request can also carry its own cancellation token with
        /// the same limit.
        /// </summary>
        private readonly TimeSpan _timeout;
        private readonly WelvaDor.Data.Services.AuthServices.ITokenStore _tokenStore;
        /// <summary>
        /// Used only by the parameterless lookup, to find the current season.
        /// </summary>
        private readonly ISqliteCalendarSeasonService _calendarSeasonService;

        /// <summary>
        /// Creates a new instance of <see cref="SqlServerAffiliateAdminService"/>.
        /// </summary>
        /// <param name="http">The HTTP client used to interact with the SQL Server-backed API.</param>
        /// <param name="calendarSeasonService">The local SQLite service for retrieving calendar season data.</param>
        public SqlServerAffiliateAdminService(HttpClient http,
            ISqliteCalendarSeasonService calendarSeasonService,ITokenStore tokenStore)
        {
            _http = http;
            // The trailing slash is trimmed so endpoint paths can start with "/": a base of
            // ".../api/" becomes ".../api", and "/AffiliateAdmin/by-email" then joins with a
            // single slash. A fixed fallback URL is used when the client has no base address.
            _baseUrl = http.BaseAddress?.ToString().TrimEnd('/') ?? "https://www.sportsportal.example/api";
            _timeout = http.Timeout;
            _calendarSeasonService = calendarSeasonService;
            _tokenStore = tokenStore;
          

        }

        /// <summary>
        /// Gets all affiliate admins for the current calendar season from the SQL Server API.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateAdmin>> GetSqlServerAffiliateAdminsFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerAffiliateAdminsFromApiAsync");
            string apiUrl = $"{_baseUrl}/AffiliateAdmin/by-CalendarSeasonId";

            try
            {
                // Get the current calendar season from local SQLite
                var currentSeason = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
                // Without a current season the API is not contacted at all and the caller gets an
                // empty list.
                if (currentSeason == null)
                {
                    Console.WriteLine("No current calendar season found.");
                    return new List<SqlServerAffiliateAdmin>();
                }

                // The countdown starts here, so the timeout covers the POST including reading the
                // buffered response body.
                var cts = new CancellationTokenSource(_timeout);

                var requestBody = new
                {
                    calendarSeasonId = currentSeason.CalendarSeasonId
                };

                // The property name is already camelCase, so the body is {"calendarSeasonId": n}
                // with or without this policy.
                var jsonBody = JsonSerializer.Serialize(requestBody, new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                });

                var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
                var httpResponse = await _http.PostAsync(apiUrl, content, cts.Token).ConfigureAwait(false);

                // Throws on any non-2xx status; the catch below turns that into an empty list.
                httpResponse.EnsureSuccessStatusCode();

                string jsonResponse = await httpResponse.Content.ReadAsStringAsync();
                // Deserialized with default options, so property matching is case-sensitive
                // against SqlServerAffiliateAdmin's names; a body of JSON null yields null, which
                // the next line replaces with an empty list.
                var data = JsonSerializer.Deserialize<List<SqlServerAffiliateAdmin>>(jsonResponse);

                return data ?? new List<SqlServerAffiliateAdmin>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                return new List<SqlServerAffiliateAdmin>();
            }
        }

        /// <summary>
        /// Gets all affiliate admins for the specified user email from the SQL Server API.
        /// </summary>
        /// <param name="userEmail">The email address of the user whose affiliate admins to retrieve.</param>
        public async Task<IEnumerable<SqlServerAffiliateAdmin>> GetSqlServerAffiliateAdminsFromApiAsync(string userEmail)
        {
            Console.WriteLine("Entering GetSqlServerAffiliateAdminsFromApiAsync");
            string apiUrl = $"{_baseUrl}/AffiliateAdmin/by-email";

            try
            {
                var cts = new CancellationTokenSource(_timeout);

                // The key is sent exactly as "user_email" because no naming policy is applied to
                // this body.
                var requestBody = new
                {
                    user_email = userEmail

                };

                var jsonBody = JsonSerializer.Serialize(requestBody);
                var emailContent = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
                var token = await _tokenStore.GetTokenAsync();
                // When the store returns null or empty, the client keeps whatever Authorization
                // header an earlier call set, or none.
                if (!string.IsNullOrEmpty(token))
                {
                    _http.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                }

                var httpResponse = await _http.PostAsync(apiUrl, emailContent, cts.Token).ConfigureAwait(false);

                // The status code is not checked here; the body is parsed whatever the status, and
                // a body that is not a JSON array makes Deserialize throw, which the catch turns
                // into an empty list.
                string jsonResponse = await httpResponse.Content.ReadAsStringAsync();
                var data = JsonSerializer.Deserialize<List<SqlServerAffiliateAdmin>>(jsonResponse);

                return data ?? new List<SqlServerAffiliateAdmin>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                return new List<SqlServerAffiliateAdmin>();
            }
        }

        /// <summary>
        /// Gets affiliate admins for a specific calendar season and user email from the SQL Server API.
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateAdmin>> GetSqlServerAffiliateAdminsFromApiAsync(int calendarSeasonId, string userEmail)
        {
            Console.WriteLine("Entering GetSqlServerAffiliateAdminsFromApiAsync");
            string apiUrl = $"{_baseUrl}/AffiliateAdmin/GetAdminAffiliatesByCalendarSeasonAndEmail";

            try
            {
                // Ensure we have a token for this call
                var token = await _tokenStore.GetTokenAsync();
                // The header is set on the shared client before the request is built, so the POST
                // below carries the latest token from the store.
                if (!string.IsNullOrEmpty(token))
                {
                    _http.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                }

                var cts = new CancellationTokenSource(_timeout);

                // Serialized without options, so the keys go out as written: calendarSeasonId and
                // userEmail.
                var requestBody = new
                {
                    calendarSeasonId = calendarSeasonId,
                    userEmail = userEmail
                };

                var jsonBody = JsonSerializer.Serialize(requestBody);
                var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
                var httpResponse = await _http.PostAsync(apiUrl, content, cts.Token).ConfigureAwait(false);

                // A non-success status is logged with its numeric code and the email, and returns
                // an empty list instead of throwing.
                if (!httpResponse.IsSuccessStatusCode)
                {
                    Console.WriteLine($"[GetSqlServerAffiliateAdminsFromApiAsync(season,email)] Server returned {(int)httpResponse.StatusCode} for email={userEmail}");
                    return new List<SqlServerAffiliateAdmin>();
                }

                var jsonResponse = await httpResponse.Content.ReadAsStringAsync();
                var data = JsonSerializer.Deserialize<List<SqlServerAffiliateAdmin>>(jsonResponse);

                return data ?? new List<SqlServerAffiliateAdmin>();
            }
            catch (Exception ex)
            {
                // Only the message is logged here, unlike the other methods, which log the whole
                // exception.
                Console.WriteLine($"[GetSqlServerAffiliateAdminsFromApiAsync(season,email)] Error: {ex.Message}");
                return new List<SqlServerAffiliateAdmin>();
            }
        }

        /// <summary>
        /// Gets all affiliate admins for a specific calendar season by ID.
        /// </summary>
        /// <param name="calendarSeasonId">The ID of the calendar season to filter by.</param>
        public async Task<IEnumerable<SqlServerAffiliateAdmin>> GetSqlServerAffiliateAdminsFromApiAsync(int calendarSeasonId)
        {
            Console.WriteLine("Entering GetAdminAffiliatesByCalendarSeason");
            string apiUrl = $"{_baseUrl}/AffiliateAdmin/GetAdminAffiliatesByCalendarSeason";

            try
            {
                    var token = await _tokenStore.GetTokenAsync();
                    // Without braces only the header assignment depends on the check; the timeout
                    // and request below run either way.
                    if (!string.IsNullOrEmpty(token))
                        _http.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                   
                var cts = new CancellationTokenSource(_timeout);

                var requestBody = new
                {
                    calendarSeasonId = calendarSeasonId
                };

                var jsonBody = JsonSerializer.Serialize(requestBody);
                var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
                var httpResponse = await _http.PostAsync(apiUrl, content, cts.Token).ConfigureAwait(false);

                // As in the email lookup, no status check is made, so only a body that parses as a
                // JSON array produces results.
                string jsonResponse = await httpResponse.Content.ReadAsStringAsync();
                var data = JsonSerializer.Deserialize<List<SqlServerAffiliateAdmin>>(jsonResponse);

                return data ?? new List<SqlServerAffiliateAdmin>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex}");
                return new List<SqlServerAffiliateAdmin>();
            }

        }

        /// <summary>
        /// Adds a new affiliate admin to the SQL Server database via the API.
        /// </summary>
        /// <param name="admin">The affiliate admin to add.</param>
        public async Task<bool> AddSqlServerAffiliateAdminAsync(SqlServerAffiliateAdmin admin)
        {

            // This method sets no Authorization header itself; the request carries whatever header
            // an earlier lookup left on the shared client.
            string apiUrl = $"{_baseUrl}/AffiliateAdmin/AddAffiliateAdmin";


            try
            {
                var cts = new CancellationTokenSource(_timeout);

                // Serialized with default options, so property names go out as declared on
                // SqlServerAffiliateAdmin, not camelCased.
                string jsonBody = System.Text.Json.JsonSerializer.Serialize(admin);
                var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

                var httpResponse = await _http.PostAsync(apiUrl, content, cts.Token).ConfigureAwait(false);

               
                // Any 2xx status counts as success; the response body is not read.
                return httpResponse.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error adding affiliate admin to SQL Server: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Deletes an affiliate admin by properties from the SQL Server database via the API.
        /// </summary>
        /// <param name="associationFederationAffiliateId">The ID of the association federation affiliate.</param>
        /// <param name="affiliateMemberV1Id">The ID of the affiliate member.</param>
        /// <param name="calendarSeasonId">The ID of the calendar season.</param>
        public async Task<bool> DeleteAsync(int associationFederationAffiliateId, int affiliateMemberV1Id, int calendarSeasonId)
        {

            // The three keys identify the record in the query string; ints need no escaping, so
            // (3, 17, 5) gives
            // ".../DeleteAffiliateAdminByProperties?associationFederationAffiliateId=3&affiliateMemberV1Id=17&calendarSeasonId=5".
            string apiUrl = $"{_baseUrl}/AffiliateAdmin/DeleteAffiliateAdminByProperties" +
                            $"?associationFederationAffiliateId={associationFederationAffiliateId}" +
                            $"&affiliateMemberV1Id={affiliateMemberV1Id}" +
                            $"&calendarSeasonId={calendarSeasonId}";

            try
            {
                var cts = new CancellationTokenSource(_timeout);

                var httpResponse = await _http.DeleteAsync(apiUrl, cts.Token).ConfigureAwait(false);

              
                // True for any 2xx status; a 404 or other error status returns false without
                // logging.
                return httpResponse.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                // Timeouts from the cancellation token and transport failures both land here and
                // return false.
                Console.WriteLine($"Error deleting affiliate admin from SQL Server: {ex}");
                return false;
            }
        }
    }
}
