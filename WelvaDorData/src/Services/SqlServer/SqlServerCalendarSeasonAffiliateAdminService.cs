using WelvaDor.Data.Models.SqlServer;
using System.Text.Json;

namespace WelvaDor.Data.Services.SqlServer
{
    /// <summary>
    /// Reads calendar season affiliate admins from the API. Every failure is logged and returns an
    /// empty list, as in the other SqlServer services.
    /// </summary>
    public class SqlServerCalendarSeasonAffiliateAdminService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public SqlServerCalendarSeasonAffiliateAdminService(HttpClient http)
        {
            _http = http;
            _baseUrl = http.BaseAddress?.ToString().TrimEnd('/') ?? string.Empty;
        }

        /// <summary>
        /// Gets the affiliate admins of every calendar season.
        /// </summary>
        public Task<IEnumerable<SqlServerCalendarSeasonAffiliateAdmin>> GetSqlServerCalendarSeasonAffiliateAdminsFromApiAsync()
            => GetAsync($"{_baseUrl}/CalendarSeasonAffiliateAdmin/GetCalendarSeasonAffiliateAdmins");

        /// <summary>
        /// Gets the affiliate admins of one calendar season.
        /// </summary>
        public Task<IEnumerable<SqlServerCalendarSeasonAffiliateAdmin>> GetSqlServerCalendarSeasonAffiliateAdminsFromApiAsync(int calendarSeasonId)
            => GetAsync($"{_baseUrl}/CalendarSeasonAffiliateAdmin/GetCalendarSeasonAffiliateAdmins?calendarSeasonId={calendarSeasonId}");

        private async Task<IEnumerable<SqlServerCalendarSeasonAffiliateAdmin>> GetAsync(string apiUrl)
        {
            Console.WriteLine($"Entering GetSqlServerCalendarSeasonAffiliateAdminsFromApiAsync: {apiUrl}");
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var response = await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonSerializer.Deserialize<List<SqlServerCalendarSeasonAffiliateAdmin>>(content) ?? new List<SqlServerCalendarSeasonAffiliateAdmin>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error calling {apiUrl}: {ex.Message}");
                return new List<SqlServerCalendarSeasonAffiliateAdmin>();
            }
        }
    }
}
