/*
 * Uploads local federation officials to the API's upsert endpoint in one JSON POST, following the
 * same retry, per-attempt timeout and logging pattern as the fixture sync. The body is built from
 * an anonymous type, so its JSON field names come straight from the selected
 * SqliteFederationOfficial properties rather than from a DTO class. Failures are logged and
 * returned as false, never thrown.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_FederationOfficialService : ISyncSqliteToSql_FederationOfficialService
{
    private readonly HttpClient _http;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly string _baseUrl;

    public SyncSqliteToSql_FederationOfficialService(HttpClient http, IConfiguration config)
    {
        _http = http;
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.league-portal.example/api";
        // Retries three times with 2, 4 and 8 second waits on any non-success status,
        // HttpRequestException or TaskCanceledException. Each retry is logged with the exception
        // message or, when there is none, the status code.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(
                3,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryCount, context) =>
                {
                    Console.WriteLine($"[FederationOfficialSync] Retry {retryCount} after {timespan.TotalSeconds}s: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                });
    }

    public async Task<bool> SyncUpFederationOfficialsBulkAsync(IList<SqliteFederationOfficial> officials)
    {
        ArgumentNullException.ThrowIfNull(officials);
        // Null throws, while an empty list returns true and no request is made.
        if (!officials.Any())
        {
            return true;
        }

        string apiUrl = $"{_baseUrl}/FederationOfficial/UpsertFederationOfficials";
        // Only these twelve properties are sent. PostAsJsonAsync serialises them with the web
        // defaults, so the names go out in camel case.
        var payload = officials.Select(o => new
        {
            o.FederationOfficialId,
            o.AssociationFederationId,
            o.FederationMemberV1Id,
            o.CalendarSeasonId,
            o.OfficialTypeId,
            o.LastChangeDateTime,
            o.MemberEmail,
            o.MemberName,
            o.MemberSurname,
            o.MemberFullname,
            o.IsUmpire,
            o.IsTechTable
        }).ToList();

        try
        {
            Console.WriteLine($"[FederationOfficialSync] Posting {payload.Count} official(s) to {apiUrl}");
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                // Each attempt creates its own 60-second token, so an attempt that times out can
                // still be followed by a full-length retry.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                return await _http.PostAsJsonAsync(apiUrl, payload, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            Console.WriteLine($"[FederationOfficialSync] Response: {(int)response.StatusCode} {response.StatusCode}");
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[FederationOfficialSync] Error body: {body}");
            }

            return response.IsSuccessStatusCode;
        }
        catch (TaskCanceledException ex)
        {
            Console.WriteLine($"[FederationOfficialSync] Request timed out: {ex.Message}");
            // Timeouts that outlast the retries, like any other exception below, end as false,
            // leaving the caller to decide whether to try again.
            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationOfficialSync] Sync error: {ex.GetType().Name} - {ex.Message}");
            return false;
        }
    }
}
