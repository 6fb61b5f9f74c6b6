/*
 * Pushes locally stored current-season member edits to the web API as JSON POSTs, either one
 * member at a time or as a list. Both methods share one retry policy built in the constructor.
 * They also share a base URL read from the Api:BaseUrl setting, which falls back to a fixed
 * address when the setting is absent. Each method returns true only when the final response has a
 * success status. A timeout surfaces as TimeoutException, and any other failure is logged and
 * rethrown to the caller.
 */
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using Microsoft.Extensions.Configuration;
using Polly;
using System.Net.Http.Json;
using System.Text.Json;

namespace WelvaDor.Data.Services.ForSyncing;

public class SyncSqliteToSql_CurrentSeasonMemberService : ISyncSqliteToSql_CurrentSeasonMemberService
{
    private readonly HttpClient _http;
    private readonly Polly.Retry.AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
    private readonly string _baseUrl;
    private readonly Dictionary<string, (DateTime cachedAt, IEnumerable<SqlServerAffiliateLeague> leagues)> _cache = new();
    private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(15);


    public SyncSqliteToSql_CurrentSeasonMemberService(HttpClient http, IConfiguration config)
    {
        _http = http;
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.league-portal.example/api";
        // Allows up to 3 retries after the first attempt, so at most 4 POSTs are sent. Waits grow
        // as 2^n seconds, giving 2, 4 then 8 seconds, 14 seconds in all. A non-success status,
        // HttpRequestException or TaskCanceledException each trigger a retry. Once retries run
        // out, the last response is returned or the last exception is rethrown.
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
                }
            );
    }

    async Task<bool> ISyncSqliteToSql_CurrentSeasonMemberService.SyncUpCurrentSeasonMemberPersonalInfoAsync(SqliteCurrentSeasonMember sqliteCurrentSeasonMember)
    {
        Console.WriteLine("Entering SyncUpCurrentSeasonMemberPersonalInfoAsync");

        string apiUrl = $"{_baseUrl}/Member/UpdateCurrentSeasonMemberIndividual";

        var memberInfo = new MemberDto()
        {
            MemberId = sqliteCurrentSeasonMember.MemberId,
            IdNumber = sqliteCurrentSeasonMember.IdNumber,
            Cellphone = sqliteCurrentSeasonMember.Cellphone
        };

        try
        {
            // The token is created once, outside the retried delegate, so its 30 seconds cover
            // every attempt and the waits between them; with up to 14 seconds of back-off, later
            // attempts get little of that time.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            HttpResponseMessage httpResponse = await _retryPolicy.ExecuteAsync(async () =>
                await _http.PostAsJsonAsync(apiUrl, memberInfo, cts.Token).ConfigureAwait(false))
                .ConfigureAwait(false);
            return httpResponse.IsSuccessStatusCode;
        }
        catch (TaskCanceledException ex)
        {
            Console.WriteLine($"Request timed out: {ex.Message}");
            // Timeouts, including cancellation when the shared token expires, become a
            // TimeoutException with the original kept as the inner exception; this catch must stay
            // before the general one to be reached.
            throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error: {ex}");
            throw;
        }
    }

    async Task<bool> ISyncSqliteToSql_CurrentSeasonMemberService.SyncUpCurrentSeasonMembersBulkAsync(IList<SqliteCurrentSeasonMember> members)
    {
        ArgumentNullException.ThrowIfNull(members);
        // An empty list sends no request and counts as success.
        if (!members.Any())
        {
            return true;
        }

        string apiUrl = $"{_baseUrl}/Member/UpdateCurrentSeasonMembersBulk";
        // Each member's id and the two fields it edits are sent, as in the single-member call.
        var payload = members.Select(m => new MemberDto
        {
            MemberId = m.MemberId,
            Cellphone = m.Cellphone,
            IdNumber = m.IdNumber
        }).ToList();

        try
        {
            // Uses the same single-token arrangement as the one-member call, with 60 seconds
            // shared by all attempts of the one bulk request.
            var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            HttpResponseMessage httpResponse = await _retryPolicy.ExecuteAsync(async () =>
                await _http.PostAsJsonAsync(apiUrl, payload, cts.Token).ConfigureAwait(false))
                .ConfigureAwait(false);
            return httpResponse.IsSuccessStatusCode;
        }
        catch (TaskCanceledException ex)
        {
            Console.WriteLine($"Bulk sync request timed out: {ex.Message}");
            throw new TimeoutException("The server took too long to respond. Please try again later.", ex);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Bulk sync error: {ex}");
            throw;
        }
    }
}
