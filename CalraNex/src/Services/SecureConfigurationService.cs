/*
 * Keeps app settings in platform secure storage: InitializeAsync seeds default entries once, and
 * typed getters read them back, throwing when an entry is absent. Seeding is guarded by a marker
 * key that is written last, so an interrupted run repeats all writes on the next call, and a
 * completed run is never repeated even if configuration later changes. Every getter except
 * GetConnectionStringAsync has no fallback, so each throws until InitializeAsync or SetValueAsync
 * has stored its key.
 */
using System;
using System.Threading.Tasks;
using CalraNex.Services.Interfaces;
using CalraNex.Utilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Storage;

namespace CalraNex.Services;

public class SecureConfigurationService : ISecureConfigurationService
{
    private const string ConnectionStringKey = "secure_connection_string";
    private const string JwtKeyKey = "secure_jwt_key";
    private const string JwtIssuerKey = "secure_jwt_issuer";
    private const string JwtAudienceKey = "secure_jwt_audience";
    private const string ApiBaseUrlKey = "secure_api_base_url";
    private const string IsInitializedKey = "secure_config_initialized";
    private const string SmtpPasswordKey = "Smtp:Password";
    private readonly IConfiguration _configuration;

    public SecureConfigurationService(IConfiguration configuration) => _configuration = configuration;

    public async Task InitializeAsync()
    {
        // Check if we've already been initialized
        var initialized = await SecureStorage.GetAsync(IsInitializedKey);
        // Any non-empty marker value counts as initialized; the stored value itself is not
        // compared.
        if (!string.IsNullOrEmpty(initialized))
            return;

        // Set up default secure configurations
        await SetValueAsync(ConnectionStringKey, _configuration.GetConnectionString("DefaultConnection") ?? "");
        await SetValueAsync(JwtKeyKey, "base64:<JWT_SIGNING_KEY>");
        await SetValueAsync(JwtIssuerKey, "https://www.league-app.example");
        await SetValueAsync(JwtAudienceKey, "league-app");
        await SetValueAsync(ApiBaseUrlKey, "https://www.league-app.example");
        await SecureStorage.SetAsync(SmtpPasswordKey, "...");

        // Mark as initialized
        await SecureStorage.SetAsync(IsInitializedKey, "true");
    }

    /// <summary>
    /// Returns null when the key has never been stored.
    /// </summary>
    public async Task<string?> GetValueAsync(string key)
    {
        return await SecureStorage.GetAsync(key);
    }

    public async Task SetValueAsync(string key, string value)
    {
        await SecureStorage.SetAsync(key, value);
    }

    public async Task<string> GetConnectionStringAsync()
    {
        // Falls back to the DefaultConnection entry in configuration only when nothing is stored
        // under the key, and throws when both are absent.
        return await GetValueAsync(ConnectionStringKey)
            ?? _configuration.GetConnectionString("DefaultConnection")
            ?? throw new InvalidOperationException("Connection string not configured");
    }

    public async Task<string> GetJwtKeyAsync()
    {
        return await GetValueAsync(JwtKeyKey)
            ?? throw new InvalidOperationException("JWT key not configured");
    }

    public async Task<string> GetJwtIssuerAsync()
    {
        return await GetValueAsync(JwtIssuerKey)
            ?? throw new InvalidOperationException("JWT issuer not configured");
    }

    public async Task<string> GetJwtAudienceAsync()
    {
        return await GetValueAsync(JwtAudienceKey)
            ?? throw new InvalidOperationException("JWT audience not configured");
    }

    public async Task<string> GetApiBaseUrlAsync()
    {
        return await GetValueAsync(ApiBaseUrlKey)
            ?? throw new InvalidOperationException("API base URL not configured");
    }

    public async Task<string> GetSmtpPasswordAsync()
    {
        return await GetValueAsync(SmtpPasswordKey)
            ?? throw new InvalidOperationException("SMTP password not configured");
    }
}
