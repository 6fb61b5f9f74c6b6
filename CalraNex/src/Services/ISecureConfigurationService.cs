namespace CalraNex.Services;

/// <summary>
/// Service for securely managing configuration values using platform-specific secure storage
/// </summary>
public interface ISecureConfigurationService
{
    /// <summary>
    /// Initialize configuration values (migrate from plain text if needed)
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Get a configuration value by key
    /// </summary>
    /// <param name="key">Configuration key</param>
    /// <returns>Configuration value or null if not found</returns>
    Task<string?> GetValueAsync(string key);

    /// <summary>
    /// Set a configuration value
    /// </summary>
    /// <param name="key">Configuration key</param>
    /// <param name="value">Configuration value</param>
    Task SetValueAsync(string key, string value);

    /// <summary>
    /// Get the database connection string
    /// </summary>
    /// <returns>Connection string</returns>
    Task<string?> GetConnectionStringAsync();

    /// <summary>
    /// Get the API authentication JWT key (for token generation)
    /// </summary>
    /// <returns>JWT key value</returns>
    Task<string?> GetJwtKeyAsync();

    /// <summary>
    /// Get the API authentication JWT issuer
    /// </summary>
    /// <returns>JWT issuer value</returns>
    Task<string?> GetJwtIssuerAsync();

    /// <summary>
    /// Get the API authentication JWT audience
    /// </summary>
    /// <returns>JWT audience value</returns>
    Task<string?> GetJwtAudienceAsync();

    /// <summary>
    /// Get the API base URL
    /// </summary>
    /// <returns>API base URL</returns>
    Task<string?> GetApiBaseUrlAsync();

    /// <summary>
    /// Get the SMTP password for Gmail
    /// </summary>
    /// <returns>SMTP password</returns>
    Task<string?> GetSmtpPasswordAsync();
}
