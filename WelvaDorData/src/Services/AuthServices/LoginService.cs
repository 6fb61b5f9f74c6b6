/*
 * Posts a login request as JSON to a fixed authentication URL and returns the reply. When that
 * reply carries a non-blank token, the token is stored through the injected ITokenStore before
 * returning. Every failure path returns null.
 */
using System;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Auth;
using Microsoft.Extensions.Configuration;  // ✅ .NET 9/MAUI

namespace WelvaDor.Data.Services.AuthServices
{
    //// 🔐 AUTHENTICATION SERVICE
    public class LoginService
    {
        private readonly HttpClient _http;
        private readonly ITokenStore _tokenStore;
        private readonly string _authenticateUrl;

        public LoginService(HttpClient http, 
                          IConfiguration config,      // ✅ .NET 9 IConfiguration
                          ITokenStore tokenStore)     // ✅ Dependency Injection
        {
            _http = http;
            _tokenStore = tokenStore;
            _authenticateUrl = "https://www.portal.example/api/Authentication";
            
        }

        public async Task<LoginResponse?> AuthenticateAsync(LoginRequest request, 
                                                           CancellationToken cancellationToken = default)
        {
            try
            {
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The linked source cancels at whichever comes first, the caller's token or 15
                // seconds, and both paths reach the OperationCanceledException catch.
                cts.CancelAfter(TimeSpan.FromSeconds(15));  // ✅ .NET 9 timeout

                var response = await _http.PostAsJsonAsync(_authenticateUrl, request, cts.Token)
                                        .ConfigureAwait(false);
                
                if (!response.IsSuccessStatusCode)
                    return null;

                var loginResponse = await response.Content
                    .ReadFromJsonAsync<LoginResponse>(cts.Token)
                    .ConfigureAwait(false);

                // The token is saved only when it is non-blank. A successful reply without one is
                // still returned, but the stored token is left unchanged.
                if (loginResponse is not null && !string.IsNullOrWhiteSpace(loginResponse.Token))
                    await _tokenStore.SetTokenAsync(loginResponse.Token)  // ✅ ITokenStore
                        .ConfigureAwait(false);

                return loginResponse;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception)
            {
                // Network errors, unreadable JSON and token-store failures all end here, so null
                // stands for every kind of failure, as it does for a non-success status above.
                return null;
            }
        }
    }
}
