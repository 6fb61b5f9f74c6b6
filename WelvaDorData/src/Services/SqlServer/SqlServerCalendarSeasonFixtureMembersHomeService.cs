/*
 * Reads the home list of calendar season fixture members into the separate home model type, from
 * an API whose base address comes from configuration.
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
    /// HTTP service for fetching team/home calendar season fixture members from API
    /// </summary>
    public class SqlServerCalendarSeasonFixtureMembersHomeService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public SqlServerCalendarSeasonFixtureMembersHomeService(HttpClient http, IConfiguration config)
        {
            _http = http;
            // Uses Api:BaseUrl when it is configured and the fixed address otherwise. The route is
            // joined with a slash, so the configured value should not end with one.
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.leaguehub.example/api";
        }

        public async Task<IEnumerable<SqlServerCalendarSeasonFixtureMemberHome>> GetSqlServerCalendarSeasonFixtureMembersHomeFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerCalendarSeasonFixtureMembersHomeFromApiAsync");
            var jsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var apiUrl = $"{_baseUrl}/SqlServerCalendarSeasonFixtureMembersHome";
            // Property names match case-insensitively. An error status throws HttpRequestException
            // from GetFromJsonAsync, while a null body turns into an empty sequence.
            var result = await _http.GetFromJsonAsync<List<SqlServerCalendarSeasonFixtureMemberHome>>(
                apiUrl, jsonOptions);
            
            Console.WriteLine($"API returned {result?.Count ?? 0} items");
            return result ?? Enumerable.Empty<SqlServerCalendarSeasonFixtureMemberHome>();
        }
    }
}
