/*
 * Fetches affiliate-member records for a calendar season over HTTP and returns them as a sequence
 * that is never null. One call reads the whole collection from a route relative to the
 * HttpClient's base address. The other builds a filtered query on an absolute address, reads the
 * raw body so it can log it, and deserializes it itself. Both match JSON property names
 * case-insensitively and write progress to the console.
 */
using System.Net.Http.Json;
using System.Text.Json;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer
{
    public class SqlServerCalendarSeasonAffiliateMemberService
    {
        private readonly HttpClient _http;

        public SqlServerCalendarSeasonAffiliateMemberService(HttpClient http)
        {
            _http = http;
        }

        public async Task<IEnumerable<SqlServerCalendarSeasonAffiliateMember>> GetSqlServerCalendarSeasonAffiliateMembersFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerCalendarSeasonAffiliateMembersFromApiAsync");
            var jsonOptions = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // The relative route is resolved against HttpClient.BaseAddress, and GetFromJsonAsync
            // throws HttpRequestException on a non-success status instead of returning.
            var result = await _http.GetFromJsonAsync<List<SqlServerCalendarSeasonAffiliateMember>>(
                "api/SqlServerCalendarSeasonAffiliateMembers", jsonOptions);
            
            Console.WriteLine($"API returned {result?.Count ?? 0} items");
            // A JSON body of null deserializes to null, which becomes an empty sequence here.
            return result ?? Enumerable.Empty<SqlServerCalendarSeasonAffiliateMember>();
        }

        public async Task<IEnumerable<SqlServerCalendarSeasonAffiliateMember>> GetSqlServerCalendarSeasonAffiliateMemberByCalendarSeasonAndGenderFromApiAsync(int calendarSeasonId, int affiliateId, int? genderId = null)
        {
            Console.WriteLine("Entering GetSqlServerCalendarSeasonAffiliateMemberByCalendarSeasonAndGenderFromApiAsync");
            var options = new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // Example: calendarSeasonId 5, affiliateId 12 and no gender give
            // calendarSeasonId=5&affiliateId=12; with genderId 2, the pair genderId=2 is appended.
            var qp = new List<string>
            {
                $"calendarSeasonId={Uri.EscapeDataString(calendarSeasonId.ToString())}",
                $"affiliateId={Uri.EscapeDataString(affiliateId.ToString())}"
            };
            if (genderId.HasValue) qp.Add($"genderId={Uri.EscapeDataString(genderId.Value.ToString())}");

            // Use the same absolute URL the web-app uses. Avoid mixed relative/absolute URIs.
            var url = "https://www.leaguehub.example/api/CalendarSeasonAffiliateMembersByCalendarSeasonAndGenderQuery?"
                    + string.Join("&", qp);

            using var response = await _http.GetAsync(url).ConfigureAwait(false);

            // Always read the body so we log it even when status is not 200
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            Console.WriteLine($"Status: {(int)response.StatusCode} {response.ReasonPhrase}; Body length: {body?.Length ?? 0}");
            // On failure the body is logged first, then EnsureSuccessStatusCode throws
            // HttpRequestException so the caller gets the error rather than an empty list.
            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine("Response body:");
                Console.WriteLine(body);
                // preserve the original API error for UI handling
                response.EnsureSuccessStatusCode();
            }

            var members = System.Text.Json.JsonSerializer.Deserialize<List<SqlServerCalendarSeasonAffiliateMember>>(body, options);
            Console.WriteLine($"API returned {members?.Count ?? 0} items");
            return members ?? Enumerable.Empty<SqlServerCalendarSeasonAffiliateMember>();
        }
    }
}
