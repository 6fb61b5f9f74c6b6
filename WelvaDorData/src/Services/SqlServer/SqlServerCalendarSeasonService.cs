/*
 * Reads all calendar seasons from the configured API within a 30-second limit. Every failure is
 * turned into a logged message and an empty list, so callers get the same result when there are no
 * seasons and when the call fails.
 */
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;

namespace WelvaDor.Data.Services.SqlServer
{
    public class SqlServerCalendarSeasonService : ISqlServerCalendarSeasonService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public SqlServerCalendarSeasonService(HttpClient http, IConfiguration config)
        {
            _http = http;
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.leaguehub.example/api";
        }

        public async Task<IEnumerable<SqlServerCalendarSeason>> GetSqlServerCalendarSeasonsFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerCalendarSeasonsFromApiAsync");
            var apiUrl = $"{_baseUrl}/CalendarSeason/GetCalendarSeasons";
            try
            {
                // Cancellation after 30 seconds surfaces as TaskCanceledException, which the first
                // catch reports as a timeout.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var response = await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false);
                // A non-success status throws HttpRequestException here, which the second catch
                // handles.
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();
                // Default serializer options apply, so JSON property names must match the model's
                // case exactly; a null body gives an empty list.
                return System.Text.Json.JsonSerializer.Deserialize<List<SqlServerCalendarSeason>>(content) ?? new List<SqlServerCalendarSeason>();
            }
            catch (TaskCanceledException ex)
            {
                Console.WriteLine($"Request timeout after 30 seconds for {apiUrl}: {ex.Message}");
                return new List<SqlServerCalendarSeason>();
            }
            catch (HttpRequestException httpEx)
            {
                Console.WriteLine($"HTTP request error for {apiUrl}: {httpEx.Message}");
                return new List<SqlServerCalendarSeason>();
            }
            catch (Exception ex)
            {
                // Any other failure, such as invalid JSON, is logged with its full exception text.
                Console.WriteLine($"Unexpected error calling {apiUrl}: {ex}");
                return new List<SqlServerCalendarSeason>();
            }
        }
    }
}
