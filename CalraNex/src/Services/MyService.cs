/*
 * Holds an injected secure configuration service and asynchronously reads a connection string and
 * an API base URL from it.
 */
namespace CalraNex.Services;

public class MyService
{
    /// <summary>
    /// Supplied by the constructor and only read afterwards.
    /// </summary>
    private readonly ISecureConfigurationService _secureConfig;

    public MyService(ISecureConfigurationService secureConfig)
    {
        _secureConfig = secureConfig;
    }

    public async Task DoSomethingAsync()
    {
        // Get connection string securely
        string connectionString = await _secureConfig.GetConnectionStringAsync();

        // Get API base URL
        string apiBaseUrl = await _secureConfig.GetApiBaseUrlAsync();
    }

}
