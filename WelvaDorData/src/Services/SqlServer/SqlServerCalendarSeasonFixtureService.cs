/*
 * Reads all calendar season fixtures from the configured API within a 10-second limit, and returns
 * an empty list on any failure instead of throwing.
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
    /// HTTP service for fetching CalendarSeasonFixture data
    /// </summary>
    public class SqlServerCalendarSeasonFixtureService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public SqlServerCalendarSeasonFixtureService(HttpClient http, IConfiguration config)
        {
            _http = http;
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.leaguehub.example/api";
        }

        public async Task<IEnumerable<SqlServerCalendarSeasonFixture>> GetSqlServerCalendarSeasonFixturesFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerCalendarSeasonFixturesFromApiAsync");
            var apiUrl = $"{_baseUrl}/SqlServerCalendarSeasonFixtures";
            try
            {
                // The token source cancels the request after 10 seconds, and disposing it at the
                // end of the block releases its timer.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    var response = await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false);
                    // The status code is not checked, so any response body goes to the
                    // deserializer. It uses default options, so property names must match
                    // case-sensitively.
                    var content = await response.Content.ReadAsStringAsync();
                    return System.Text.Json.JsonSerializer.Deserialize<List<SqlServerCalendarSeasonFixture>>(content) ?? new List<SqlServerCalendarSeasonFixture>();
                }
            }
            catch (Exception ex)
            {
                // Timeouts, transport errors and unparsable JSON all end here and are reported as
                // an empty list.
                Console.WriteLine($"Error: {ex}");
                return new List<SqlServerCalendarSeasonFixture>();
            }
        }
    }
}
