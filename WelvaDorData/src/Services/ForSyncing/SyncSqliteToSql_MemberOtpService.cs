/*
 * Pushes one member's hashed OTP to a remote upsert endpoint, authorizing with a bearer token from
 * IAuthService. A Polly policy built in the constructor retries transient failures with
 * exponential backoff. The method returns true only for a success status. It returns false when
 * the token is missing, when the server rejects the request, when retries run out, or when any
 * exception escapes.
 */
using WelvaDor.Data.Models.Results;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using Microsoft.Extensions.Configuration;
using Polly;
using Polly.Retry;
using System.Net;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.ForSyncing
{
    public class SyncSqliteToSql_MemberOtpService : ISyncSqliteToSql_MemberOtpService
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;
        private readonly AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;
        private readonly IAuthService _authService;

        public SyncSqliteToSql_MemberOtpService(HttpClient http, IConfiguration config, IAuthService authService)
        {
            _http = http;
            _authService = authService;
            _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.app.example/api";
            // Retries non-success responses except 401 and 400, which a resend would not change,
            // plus HttpRequestException and TaskCanceledException. The waits are 2^n seconds,
            // giving 2, 4 and 8, so there are at most four attempts and 14 seconds of waiting.
            // onRetry does nothing.
            _retryPolicy = Polly.Policy
                .HandleResult<HttpResponseMessage>(r =>
                    !r.IsSuccessStatusCode &&
                    r.StatusCode != HttpStatusCode.Unauthorized &&
                    r.StatusCode != HttpStatusCode.BadRequest)
                .Or<HttpRequestException>()
                .Or<TaskCanceledException>()
                .WaitAndRetryAsync(
                    retryCount: 3,
                    sleepDurationProvider: retryAttempt =>
                        TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
                    onRetry: (outcome, timespan, retryCount, context) => { });
        }

        public async Task<bool> SyncUpMemberOtpAsync(SqliteMemberOtp memberOtp)
        {
            ArgumentNullException.ThrowIfNull(memberOtp);
            // The token is fetched once before the retry loop, so every attempt reuses it. A null
            // or empty token returns false with no HTTP call.
            var token = await _authService.GetTokenAsync();
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            var apiUrl = $"{_baseUrl}/MemberOtp/UpsertMemberOtp";
            var payload = new
            {
                MemberId = memberOtp.MemberId,
                HashedOtpPin = memberOtp.HashedOtpPin
            };

            try
            {
                var response = await _retryPolicy.ExecuteAsync(async () =>
                {
                    // Each attempt gets its own 60-second limit. Expiry surfaces as
                    // TaskCanceledException, which the policy retries.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(60));
                    // A fresh HttpRequestMessage is built per attempt because HttpClient refuses
                    // to send the same message twice.
                    var request = new HttpRequestMessage(HttpMethod.Post, apiUrl);
                    request.Content = JsonContent.Create(payload);
                    request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    return await _http.SendAsync(request, cts.Token).ConfigureAwait(false);
                }).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    // The body of the final failed response, including one left after retries run
                    // out, is read and discarded.
                    await response.Content.ReadAsStringAsync();
                    return false;
                }
            }
            catch (TaskCanceledException)
            {
                // After the last attempt times out, Polly rethrows that exception here instead of
                // returning a response.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }
}
