/*
 * Posts fixture member changes from the local SQLite store to a remote HTTP API as JSON, with one
 * method for upserts and one for deletes. Both follow the same path: reject null, treat an empty
 * list as success, fetch a bearer token once, build and serialize the payload, then send it
 * through a shared retry policy with a fresh request for each attempt. A missing token, a
 * non-success final response or any exception yields false; only a 2xx final response yields true.
 */
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_FixtureMemberService : ISyncSqliteToSql_FixtureMemberService
{
    private readonly HttpClient _http;
    private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly string _baseUrl;
    private readonly IAuthService _authService;

    public SyncSqliteToSql_FixtureMemberService(HttpClient http, IConfiguration config, IAuthService authService)
    {
        _http = http;
        _authService = authService;
        // Falls back to a built-in default address when the Api:BaseUrl setting is absent; the
        // endpoint paths are appended to it.
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.matchsync.example/api";

        // Retry up to 3 times with exponential back-off; never retry a 500
        _retryPolicy = Policy
            .Handle<HttpRequestException>()
            .Or<TaskCanceledException>()
            .OrResult<HttpResponseMessage>(r => (int)r.StatusCode >= 500 &&
                                                r.StatusCode != System.Net.HttpStatusCode.InternalServerError)
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                onRetry: (outcome, timespan, retryCount, context) =>
                {
                    // Logs the exception message when the attempt threw, otherwise the status code
                    // of the response being retried.
                    Console.WriteLine($"Retry {retryCount} after {timespan.TotalSeconds}s delay due to: {outcome.Exception?.Message ?? outcome.Result?.StatusCode.ToString()}");
                });
    }

    public async Task<bool> SyncUpFixtureMembersBulkAsync(IList<SqliteFixtureMember> fixtureMembers)
    {
        ArgumentNullException.ThrowIfNull(fixtureMembers);

        if (!fixtureMembers.Any())
            return true;

        // The token is fetched once and reused for every retry attempt.
        var token = await _authService.GetTokenAsync().ConfigureAwait(false);
        if (string.IsNullOrEmpty(token))
        {
            Console.WriteLine("[SyncUpFixtureMembersBulkAsync] No auth token — skipping upsert.");
            return false;
        }

        var apiUrl = $"{_baseUrl}/FixtureMember/UpsertFixtureMembers";

        // Members flagged deleted are dropped here, so IsDeleted is false in every DTO sent; if
        // all input members are deleted, the list is empty but is still posted. Null flags become
        // false, except IsActive, which defaults to true.
        var dtos = fixtureMembers
            .Where(m => !m.IsDeleted.GetValueOrDefault())
            .Select(m => new FixtureMemberDto
            {
                FederationFixtureId = m.FederationFixtureId,
                IsHomeTeam = m.IsHomeTeam,
                AffiliateLeagueV1Id = m.AffiliateLeagueV1Id,
                AffiliateMemberV1Id = m.AffiliateMemberV1Id,
                CalendarSeasonId = m.CalendarSeasonId,
                MemberId = m.MemberId,
                MemberName = m.Name,
                MemberSurname = m.Surname,
                MemberFullname = m.MemberFullname,
                FixtureMemberId = m.FixtureMemberId,
                PlayerNumber = m.PlayerNumber,
                IsCaptain = m.IsCaptain.GetValueOrDefault(),
                IsViceCaptain = m.IsViceCaptain.GetValueOrDefault(),
                IsGoalKeeper = m.IsGoalKeeper.GetValueOrDefault(),
                IsActive = m.IsActive.GetValueOrDefault(true),
                IsDeleted = m.IsDeleted.GetValueOrDefault()
            })
            .ToList();

        // Serialized once, so each retry sends the same body.
        var serialized = JsonSerializer.Serialize(dtos);

        try
        {
            // Transport errors, timeouts and status codes of 501 or higher are retried up to 3
            // times after 2, 4 and 8 seconds, so there are at most four sends. A final 5xx
            // response is returned rather than thrown and ends as false below.
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                // Each attempt builds its own 60-second timeout and request message, since an
                // HttpRequestMessage cannot be sent twice.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                using var request = new HttpRequestMessage(HttpMethod.Post, apiUrl)
                {
                    Content = new StringContent(serialized, Encoding.UTF8, "application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Bearer", token);
                return await _http.SendAsync(request, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }
        catch (TaskCanceledException ex)
        {
            // A timeout that outlasts all retries arrives here as a TaskCanceledException.
            Console.WriteLine("FixtureMember sync request timed out: " + ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine("FixtureMember sync error: " + ex.Message);
            return false;
        }
    }

    public async Task<bool> DeleteFixtureMembersFromServerAsync(IList<SqliteFixtureMember> deletedMembers)
    {
        ArgumentNullException.ThrowIfNull(deletedMembers);

        if (!deletedMembers.Any())
            return true;

        var token = await _authService.GetTokenAsync().ConfigureAwait(false);
        if (string.IsNullOrEmpty(token))
        {
            Console.WriteLine("[DeleteFixtureMembersFromServerAsync] No auth token — skipping delete.");
            return false;
        }

        var apiUrl = $"{_baseUrl}/FixtureMember/DeleteFixtureMembers";

        // Unlike the upsert, no IsDeleted filter is applied: every member in the list is sent,
        // identified only by member, fixture and league ids.
        var dtos = deletedMembers.Select(m => new DeleteFixtureMemberDto
        {
            AffiliateMemberV1Id = m.AffiliateMemberV1Id,
            FederationFixtureId = m.FederationFixtureId,
            AffiliateLeagueV1Id = m.AffiliateLeagueV1Id
        }).ToList();

        var serialized = JsonSerializer.Serialize(dtos);

        try
        {
            var response = await _retryPolicy.ExecuteAsync(async () =>
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                using var request = new HttpRequestMessage(HttpMethod.Post, apiUrl)
                {
                    Content = new StringContent(serialized, Encoding.UTF8, "application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Bearer", token);
                return await _http.SendAsync(request, cts.Token).ConfigureAwait(false);
            }).ConfigureAwait(false);

            // The same outcome rules as the upsert apply: only a 2xx final response counts as
            // success.
            return response.IsSuccessStatusCode;
        }
        catch (TaskCanceledException ex)
        {
            Console.WriteLine("FixtureMember delete sync timed out: " + ex.Message);
            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine("FixtureMember delete sync error: " + ex.Message);
            return false;
        }
    }
}
