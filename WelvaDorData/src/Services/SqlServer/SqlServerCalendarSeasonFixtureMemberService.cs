/*
 * Reads every calendar season fixture member from a route relative to the HttpClient's base
 * address and returns them as a non-null sequence, matching JSON property names
 * case-insensitively.
 */
using WelvaDor.Data.Models.SqlServer;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.SqlServer
{
    /// <summary>
    /// HTTP service for fetching CalendarSeasonFixtureMember (participant) data
    /// </summary>
    public class SqlServerCalendarSeasonFixtureMemberService
    {
        private readonly HttpClient _http;

        public SqlServerCalendarSeasonFixtureMemberService(HttpClient http)
        {
            _http = http;
        }

        /// <summary>
        /// Gets all calendar season fixture members/participants from API
        /// </summary>
        public async Task<IEnumerable<SqlServerCalendarSeasonFixtureMember>> GetSqlServerCalendarSeasonFixtureMembersFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerCalendarSeasonFixtureMembersFromApiAsync");
            var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // GetFromJsonAsync throws HttpRequestException on a non-success status, so only a
            // successful body reaches the null check below. A body of null yields an empty
            // sequence.
            var result = await _http.GetFromJsonAsync<List<SqlServerCalendarSeasonFixtureMember>>(
                "api/SqlServerCalendarSeasonFixtureMembers", jsonOptions);
            
            Console.WriteLine($"API returned {result?.Count ?? 0} items");
            return result ?? Enumerable.Empty<SqlServerCalendarSeasonFixtureMember>();
        }
    }
}
