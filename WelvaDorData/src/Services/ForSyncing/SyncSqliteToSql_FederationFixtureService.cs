/*
 * Sends all local federation fixtures in one JSON POST to the API's upsert endpoint, copying each
 * fixture's schedule, team, official, sign-off and walk-over fields into a FederationFixtureDto.
 * Requests go through a retry policy built once in the constructor, with the base URL taken from
 * Api:BaseUrl or a fixed fallback. Unlike the member sync, failures are never thrown. Timeouts and
 * other exceptions are logged and reported as false. A non-success reply has its body logged
 * before returning false.
 */
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Holds only the HttpClient, the policy and the URL, all readonly after construction, so calls do
/// not depend on each other's state.
/// </summary>
public class SyncSqliteToSql_FederationFixtureService : ISyncSqliteToSql_FederationFixtureService
{
    private readonly HttpClient _http;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly string _baseUrl;

    public SyncSqliteToSql_FederationFixtureService(HttpClient http, IConfiguration config)
    {
        _http = http;
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.league-portal.example/api";
        // Retries up to 3 times after the first POST on a non-success status, HttpRequestException
        // or TaskCanceledException, waiting 2, 4 and 8 seconds. After the last retry, the final
        // response or exception is passed on to the method's own handling.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r => !r.IsSuccessStatusCode)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(
                3,
                retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                onRetry: (outcome, timespan, retryCount, context) =>
                {
                    Console.WriteLine($"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                });
    }

    public async Task<bool> SyncUpFederationFixturesBulkAsync(IList<SqliteFederationFixture> fixtures)
    {
        ArgumentNullException.ThrowIfNull(fixtures);
        // Null input throws, while an empty list returns true without calling the API.
        if (!fixtures.Any())
        {
            return true;
        }

        string apiUrl = $"{_baseUrl}/FederationFixture/UpsertFederationFixtures";
        // The list is materialised once, so every retry posts the same payload. GenderId prefers
        // FederationFixtureGenderId and falls back to GenderId only when that is null; for
        // example, values 2 and 1 give 2, and null and 1 give 1.
        var payload = fixtures.Select(f => new FederationFixtureDto
        {
            FederationFixtureId = f.FederationFixtureId,
            CalendarSeasonId = f.CalendarSeasonId,
            FixtureDateTime = f.FixtureDateTime,
            AssociationFederationId = f.AssociationFederationId,
            AffiliateLeagueId_Home = f.AffiliateLeagueId_Home,
            AffiliateLeagueId_Away = f.AffiliateLeagueId_Away,
            FederationVenueId = f.FederationVenueId,
            TechTableAssociationMemberId = f.TechTableAssociationMemberId,
            TechTableMemberId = f.TechTableMemberId,
            HomeLeagueId = f.HomeLeagueId,
            FixtureStatusId = f.FixtureStatusId,
            FixtureStatus = f.FixtureStatus,
            Remarks = f.Remarks,
            HomeLeagueName = f.HomeLeagueName,
            AwayLeagueId = f.AwayLeagueId,
            AwayLeagueName = f.AwayLeagueName,
            HomeAffiliateName = f.HomeAffiliateName,
            AwayAffiliateName = f.AwayAffiliateName,
            HomeUmpireMemberId = f.HomeUmpireMemberid,
            AwayUmpireMemberId = f.AwayUmpireMemberid,
            HomeUmpireFullname = f.HomeUmpireFullname,
            AwayUmpireFullname = f.AwayUmpireFullname,
            GenderId = f.FederationFixtureGenderId ?? f.GenderId,
            FederationFixtureLeagueId = f.FederationFixtureLeagueId,
            FederationFixtureLeagueName = f.FederationFixtureLeagueName,
            HomeTeamCoachMemberId = f.HomeTeamCoachMemberId,
            HomeTeamManagerMemberId = f.HomeTeamManagerMemberId,
            AwayTeamCoachMemberId = f.AwayTeamCoachMemberId,
            AwayTeamManagerMemberId = f.AwayTeamManagerMemberId,
            HomeUmpireSignedOff = f.HomeUmpireSignedOff,
            HomeUmpireSignOffTimestamp = f.HomeUmpireSignOffTimestamp,
            HomeUmpireSignOffName = f.HomeUmpireSignOffName,
            HomeUmpireSignOffRemark = f.HomeUmpireSignOffRemark,
            AwayUmpireSignedOff = f.AwayUmpireSignedOff,
            AwayUmpireSignOffTimestamp = f.AwayUmpireSignOffTimestamp,
            AwayUmpireSignOffName = f.AwayUmpireSignOffName,
            AwayUmpireSignOffRemark = f.AwayUmpireSignOffRemark,
            HomeCoachSignedOff = f.HomeCoachSignedOff,
            HomeCoachSignOffTimestamp = f.HomeCoachSignOffTimestamp,
            HomeCoachSignOffName = f.HomeCoachSignOffName,
            HomeCoachSignOffRemark = f.HomeCoachSignOffRemark,
            AwayCoachSignedOff = f.AwayCoachSignedOff,
            AwayCoachSignOffTimestamp = f.AwayCoachSignOffTimestamp,
            AwayCoachSignOffName = f.AwayCoachSignOffName,
            AwayCoachSignOffRemark = f.AwayCoachSignOffRemark,
            TechTableSignedOff = f.TechTableSignedOff,
            TechTableSignOffTimestamp = f.TechTableSignOffTimestamp,
            TechTableSignOffName = f.TechTableSignOffName,
            TechTableSignOffRemark = f.TechTableSignOffRemark,
            IsWalkOver = f.IsWalkOver,
            WalkOverWinnerAffiliateLeagueId = f.WalkOverWinnerAffiliateLeagueId,
            WalkOverWinnerName = f.WalkOverWinnerName
        }).ToList();

        try
        {
            Console.WriteLine($"[FederationFixtureSync] Posting {payload.Count} fixture(s) to {apiUrl}");
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                // Each attempt gets a fresh 60-second token, disposed when that attempt ends, so
                // every retry has its full time rather than sharing one deadline.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                return await _http.PostAsJsonAsync(apiUrl, payload, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            Console.WriteLine($"[FederationFixtureSync] Response: {(int)response.StatusCode} {response.StatusCode}");
            if (!response.IsSuccessStatusCode)
            {
                // The error body is read only for logging; the result is still decided by the
                // status code alone.
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[FederationFixtureSync] Error body: {body}");
            }

            return response.IsSuccessStatusCode;
        }
        catch (TaskCanceledException ex)
        {
            Console.WriteLine($"[FederationFixtureSync] Request timed out: {ex.Message}");
            // A timeout that survives every retry is reported as false instead of being thrown, so
            // callers only ever see a boolean.
            return false;
        }
        catch (Exception ex)
        {
            // Any other exception, including a final HttpRequestException, is logged by type name
            // and message only and also yields false.
            Console.WriteLine($"[FederationFixtureSync] Sync error: {ex.GetType().Name} - {ex.Message}");
            return false;
        }
    }
}
