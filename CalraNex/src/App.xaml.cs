using CalraNex.Helpers;
using CalraNex.Services;

namespace CalraNex;

/// <summary>
/// The application: resources from App.xaml, one window holding the AppShell.
/// </summary>
public partial class App : Application
{
    private readonly ISecureConfigurationService _secureConfigurationService;
    private readonly IDataSyncDownService _dataSyncDownService;

    public App(ISecureConfigurationService secureConfigurationService, IDataSyncDownService dataSyncDownService)
    {
        InitializeComponent();
        _secureConfigurationService = secureConfigurationService;
        _dataSyncDownService = dataSyncDownService;
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        // The shell resolves its services from MauiProgram.ServiceProvider, which exists by now.
        var window = new Window(new AppShell());
        _ = StartAsync();
        return window;
    }

    /// <summary>
    /// Seeds the secure settings and runs the SQLite migrations, then releases the shell's
    /// session restore, which waits for secure storage to be ready.
    /// </summary>
    private async Task StartAsync()
    {
        try
        {
            await _secureConfigurationService.InitializeAsync();
            await _dataSyncDownService.RunStartupMigrationsAsync();
        }
        catch (Exception ex)
        {
            FileLogger.Log($"[App] Startup error: {ex.Message}");
        }
        finally
        {
            AppShell.SignalSecureStorageReady();
        }
    }
}
