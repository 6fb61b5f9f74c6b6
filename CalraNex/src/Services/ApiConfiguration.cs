namespace CalraNex.Services;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

public class ApiConfiguration
{
    public static string GetBaseUrl(string configuredUrl)
    {
        return configuredUrl;
    }

    public static string GetApiBaseUrl()
    {
        // If the service provider or the configuration is not available yet, both lookups return
        // null and the hardcoded fallback is used.
        var host = MauiProgram.ServiceProvider?.GetService<IConfiguration>();

        // 1. Explicit dev override from config
        var devUrl = host?.GetSection("Apis")["DevBaseUrl"];
        if (!string.IsNullOrWhiteSpace(devUrl)) return devUrl;

        // 2. Normal base URL from config
        var baseUrl = host?.GetSection("Apis")["BaseUrl"];
        if (!string.IsNullOrWhiteSpace(baseUrl)) return baseUrl;

        // 3. Last-resort hardcoded fallback
        return "https://www.app.example/api";
    }

    /// <summary>
    /// Returns the URL used to check connectivity before showing the login page.
    /// Uses PingUrl if set; falls back to the API base URL.
    /// </summary>
    public static string GetPingUrl()
    {
        var host = MauiProgram.ServiceProvider?.GetService<IConfiguration>();
        var pingUrl = host?.GetSection("Apis")["PingUrl"];
        // Whitespace-only values count as unset, the same as in GetApiBaseUrl.
        if (!string.IsNullOrWhiteSpace(pingUrl)) return pingUrl;

        // Default: fall back to the API base URL
        return GetApiBaseUrl(); 
    }
}
