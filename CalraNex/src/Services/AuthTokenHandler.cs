/*
 * Sits in an HttpClient handler pipeline and asks the auth service for a token before each
 * request; a non-empty token is sent as a Bearer Authorization header, while a null or empty token
 * leaves the request unchanged.
 */
namespace CalraNex.Services;

using WelvaDor.Data.Services.AuthService.Interface;
using System;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Handler that adds authorization header to requests
/// </summary>
public class AuthTokenHandler : DelegatingHandler
{
    private readonly IAuthService _authService;

    public AuthTokenHandler(IAuthService authService)
    {
        _authService = authService;
    }

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        var token = await _authService.GetTokenAsync();
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
