using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Asks the API's health endpoint whether the server is online; an unreachable server is reported
/// as "Offline" with the error text, never thrown.
/// </summary>
public class SqlServerOnlineStatusService : SqlServerApiServiceBase, ISqlServerOnlineStatusService
{
    public SqlServerOnlineStatusService(HttpClient http, IConfiguration config) : base(http, config) { }

    public async Task<SqlServerOnlineStatusResult> CheckSqlServerOnlineStatusAsync()
    {
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var response = await _http.GetAsync($"{_baseUrl}/health", cts.Token).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return SqlServerOnlineStatusResult.Create((int)response.StatusCode, body);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SqlServerOnlineStatus] Error: {ex.Message}");
            return SqlServerOnlineStatusResult.Create(0, ex.Message);
        }
    }
}
