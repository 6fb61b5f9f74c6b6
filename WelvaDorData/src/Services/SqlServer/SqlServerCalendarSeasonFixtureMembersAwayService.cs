/*
 * Reads the away list of calendar season fixture members from an API whose base address comes from
 * configuration, and returns a non-null sequence.
 */
using WelvaDor.Data.Models.SqlServer;
using System.Collections.Generic;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace WelvaDor.Data.Services.SqlServer
{
    /// <summary>
    /// HTTP service for fetching "away" calendar season fixture members from API
    /// </summary>
    public class SqlServerCalendarSeasonFixtureMembersAwayService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public SqlServerCalendarSeasonFixtureMembersAwayService(HttpClient http, IConfiguration config)
        {
            _http = http;
            // Api:BaseUrl from configuration takes precedence, and the fixed address is used only
            // when it is missing. The value should not end in a slash, since routes are appended
            // after one.
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.leaguehub.example/api";
        }

        public async Task<IEnumerable<SqlServerCalendarSeasonFixtureMember>> GetSqlServerCalendarSeasonFixtureMembersAwayFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerCalendarSeasonFixtureMembersAwayFromApiAsync");
            var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var apiUrl = $"{_baseUrl}/SqlServerCalendarSeasonFixtureMembersAway";
            // A non-success status makes GetFromJsonAsync throw HttpRequestException, while a null
            // body becomes an empty sequence.
            var result = await _http.GetFromJsonAsync<List<SqlServerCalendarSeasonFixtureMember>>(
                apiUrl, jsonOptions);
            
            Console.WriteLine($"API returned {result?.Count ?? 0} items");
            return result ?? Enumerable.Empty<SqlServerCalendarSeasonFixtureMember>();
        }
    }
}
