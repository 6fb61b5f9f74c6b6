using WelvaDor.Data.Models.SqlServer;
using System.Text.Json;

namespace WelvaDor.Data.Services.SqlServer
{
    /// <summary>
    /// Reads the association federations from the API. Every failure is logged and returns an empty list, as in the
    /// other SqlServer services.
    /// </summary>
    public class SqlServerAssociationFederationService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public SqlServerAssociationFederationService(HttpClient http)
        {
            _http = http;
            // The slash is trimmed so the path joins with one slash. With no BaseAddress the URL
            // stays relative.
            _baseUrl = http.BaseAddress?.ToString().TrimEnd('/') ?? string.Empty;
        }

        public async Task<IEnumerable<SqlServerAssociationFederation>> GetSqlServerAssociationFederationsFromApiAsync()
        {
            Console.WriteLine("Entering GetSqlServerAssociationFederationsFromApiAsync");
            var apiUrl = $"{_baseUrl}/AssociationFederation/GetAssociationFederations";
            try
            {
                // Every call gets a fresh 30-second limit. On timeout the cancellation lands in
                // the catch.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var response = await _http.GetAsync(apiUrl, cts.Token).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A literal null body becomes an empty list. Default options compare names
                // case-sensitively.
                return JsonSerializer.Deserialize<List<SqlServerAssociationFederation>>(content) ?? new List<SqlServerAssociationFederation>();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error calling {apiUrl}: {ex.Message}");
                return new List<SqlServerAssociationFederation>();
            }
        }
    }
}
