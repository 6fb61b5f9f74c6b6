using System.Net.Http.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Posts local affiliate league members to the server's upsert endpoint, the nine fields
/// SqlServerAffiliateLeagueMemberService sends there with the member and club ids, the team's gender,
/// league and name, and the member's code and names, as the online add sends them. The caller clears
/// SyncRequired on true.
/// </summary>
public class SyncSqliteToSql_AffiliateLeagueMemberService : ISyncSqliteToSql_AffiliateLeagueMemberService
{
    private readonly HttpClient _http;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly string _baseUrl;

    public SyncSqliteToSql_AffiliateLeagueMemberService(HttpClient http, IConfiguration config)
    {
        _http = http;
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.leaguehub.example/api";
        // As in SyncSqliteToSql_AffiliateLeagueService: only 5xx, transport errors and
        // cancellations are retried, after 2, 4 and 8 s.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r => (int)r.StatusCode >= 500)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
    }

    /// <summary>
    /// Returns true for an empty list without calling the server; otherwise true when the server
    /// answers success with {"success": true}. A null list throws.
    /// </summary>
    public async Task<bool> SyncUpAffiliateLeagueMembersBulkAsync(IList<SqliteAffiliateLeagueMember> affiliateLeagueMembers)
    {
        ArgumentNullException.ThrowIfNull(affiliateLeagueMembers);
        if (affiliateLeagueMembers.Count == 0)
            return true;

        var apiUrl = _baseUrl + "/AffiliateLeagueMember/UpsertAffiliateLeagueMembers";
        var payload = affiliateLeagueMembers.Select(m => new
        {
            m.AffiliateLeagueV1Id,
            m.AffiliateMemberV1Id,
            m.MemberId,
            m.AssociationFederationAffiliateId,
            m.GenderId,
            m.LeagueId,
            m.AffiliateLeagueName,
            m.MemberCode,
            m.Name,
            m.Surname,
            m.Email,
            m.AffiliateLeagueMemberDateFrom,
            m.AffiliateLeagueMemberDateTo,
            m.CalendarSeasonId,
            m.IsCaptain,
            m.IsViceCaptain,
            m.PlayerNumber,
            m.IsActive
        }).ToList();

        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            var response = await _retryPolicy.ExecuteAsync(() => _http.PostAsJsonAsync(apiUrl, payload, cts.Token)).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"UpsertAffiliateLeagueMembers failed: {(int)response.StatusCode} {response.StatusCode} – {err}");
                return false;
            }
            var result = await response.Content.ReadFromJsonAsync<UpsertResponse>().ConfigureAwait(false);
            return result?.Success ?? false;
        }
        catch (TaskCanceledException ex)
        {
            Console.WriteLine("Bulk sync request timed out: " + ex.Message);
            throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
        }
    }

    private sealed record UpsertResponse([property: JsonPropertyName("success")] bool Success);
}
