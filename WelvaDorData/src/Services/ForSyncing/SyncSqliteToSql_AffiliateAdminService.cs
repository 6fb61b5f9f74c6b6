/*
 * Sends locally stored affiliate admins to a remote HTTP API in one bulk post, and asks the API to
 * delete a single admin. Both calls share one Polly policy that retries any non-success response,
 * network error or cancellation. Each call runs under its own 60 second token. The bulk upload
 * turns a timeout into TimeoutException and rethrows other errors, while delete catches every
 * error and returns false.
 */
using System.Text.Json;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_AffiliateAdminService : ISyncSqliteToSql_AffiliateAdminService
{
    private readonly HttpClient _http;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly string _baseUrl;

    private readonly Dictionary<string, (DateTime Timestamp, IEnumerable<SqlServerAffiliateLeagueMember> Data)> _cache = new();
    private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);

    public SyncSqliteToSql_AffiliateAdminService(HttpClient http, IConfiguration config)
    {
        _http = http;
        // Reads Api:BaseUrl from configuration and falls back to the fixed default when the key is
        // missing.
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.leaguehub.example/api";

        // Waits are 2^attempt seconds, so 2, 4 and 8 seconds; a call that keeps failing is tried
        // four times in all.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryCount, context) =>
                {
                    // Logs the exception message, or for a failed response its status code.
                    Console.WriteLine(
                        $"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                });
    }

    public async Task<bool> SyncUpAffiliateAdminsBulkAsync(IEnumerable<SqliteAffiliateAdmin> affiliateAdmins)
    {
        var apiUrl = _baseUrl + "/AffiliateAdmin/UpsertAffiliateAdmins";

        try
        {
            // One token spans every attempt and every retry wait, so the 60 seconds include up to
            // 14 seconds of waiting.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60)); // adjust timeout as needed

            var result = await _retryPolicy.ExecuteAsync(async () =>
            {
                return await _http.PostAsJsonAsync(apiUrl, affiliateAdmins, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            // When retries run out on a failed response, Polly hands back that last response, so
            // the caller gets false rather than an exception.
            return result.IsSuccessStatusCode;
        }
        catch (TaskCanceledException ex)
        {
            Console.WriteLine("Bulk sync request timed out: " + ex.Message);
            // Gives callers a TimeoutException while keeping the cancellation as the inner
            // exception.
            throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Bulk sync error: {ex}");
            throw;
        }
    }

    /// <summary>
    /// Deletes the admin on the server by affiliate, V1 member id and season; any failure gives false.
    /// </summary>
    public async Task<bool> DeleteAffiliateAdminAsync(int associationFederationAffiliateId, int affiliateMemberV1Id, int calendarSeasonId)
    {
        // The three ids are ints, so they go into the query string without any escaping.
        var apiUrl = $"{_baseUrl}/AffiliateAdmin/DeleteAffiliateAdminByProperties?associationFederationAffiliateId={associationFederationAffiliateId}" +
                     $"&affiliateMemberV1Id={affiliateMemberV1Id}&calendarSeasonId={calendarSeasonId}";
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            var result = await _retryPolicy.ExecuteAsync(() => _http.DeleteAsync(apiUrl, cts.Token)).ConfigureAwait(false);
            return result.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error deleting affiliate admin: {ex.Message}");
            return false;
        }
    }
}
