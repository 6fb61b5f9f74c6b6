/*
 * Uploads a list of local affiliate admins as JSON to a remote sync endpoint and returns the
 * parsed SyncResult. Every failure path, whether a non-success status, a bad body, a network error
 * or a cancellation, is written to the console and returns null. Callers therefore cannot tell
 * failures apart from the return value.
 */
using WelvaDor.Data.Models.Results;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Json;


namespace WelvaDor.Data.Services.ForSyncing
{
    public class SyncSqlServerFromSqlLiteService : ISyncSqlServerFromSqlLiteService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;
        private readonly SqliteCrudService<LocalRemoteDatabaseLoaded> _crudService;

        public SyncSqlServerFromSqlLiteService(
            HttpClient http,
            IConfiguration config,
            SqliteCrudService<LocalRemoteDatabaseLoaded> crudService)
        {
            _http = http;
            // When Api:BaseUrl is missing, a built-in base URL is used. Paths are appended with a
            // leading slash, so a configured value ending in a slash yields a double slash.
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.app.example/api";
            _crudService = crudService;
        }

        public async Task<SyncResult?> SyncAffiliateAdminsAsync(
            List<SqliteAffiliateAdmin> admins,
            bool deleteMissing = false,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // bool.ToString gives "True" or "False", and ToLower turns it into "false" in
                // "...?deleteMissing=false".
                var url = $"{_baseUrl}/SyncFromSqlite/SqlServerSync_AffiliateAdmin?deleteMissing={deleteMissing.ToString().ToLower()}";
                var response = await _http.PostAsJsonAsync(url, admins, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    // A body that doesn't deserialize throws inside the try, so it also ends as
                    // null through the catch.
                    return await response.Content.ReadFromJsonAsync<SyncResult>(cancellationToken);
                }
                else
                {
                    var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
                    Console.WriteLine($"Error syncing AffiliateAdmins: {errorContent}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Cancellation through the token lands here as well, so a cancelled sync returns
                // null instead of throwing.
                Console.WriteLine($"Error syncing AffiliateAdmins: {ex}");
                return null;
            }
        }
    }
}
