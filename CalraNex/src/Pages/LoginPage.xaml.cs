/*
 * Code-behind for the login page: the constructor sets the injected page model as the binding
 * context and keeps an alert service that the other handlers use to report results and errors. The
 * handlers toggle password masking, check the remote API's health endpoint, send a test email, and
 * navigate to the registration or password-recovery routes through Shell. The test handlers get
 * their services from MauiProgram.ServiceProvider when clicked, not through the constructor.
 */
using CalraNex.PageModels;
using WelvaDor.Data.Constants;
using WelvaDor.Data.Services.Email.Interface;
using WelvaDor.Data.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui.Views;
using CalraNex.Services;

namespace CalraNex.Pages;

/// <summary>
/// Login page for user authentication.
/// </summary>
public partial class LoginPage : ContentPage
{
    private readonly IAlertService _alertService;

    public LoginPage(LoginPageModel model, IAlertService alertService)
    {
        InitializeComponent();
        BindingContext = model;
        _alertService = alertService;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    private void OnPasswordEyeToggled(object? sender, TappedEventArgs e)
    {
        // Flipping IsPassword switches masking; the icon glyph is then set from the new state, and
        // only when the tapped sender is a Label.
        PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        if (sender is Label icon)
            icon.Text = PasswordEntry.IsPassword ? "\uE5F2" : "\uE5F5";
    }

    private async void OnTestMicroserviceClicked(object? sender, EventArgs e)
    {
    }

    private async void OnTestRemoteSiteClicked(object? sender, EventArgs e)
    {
        try
        {
            var connectivity = MauiProgram.ServiceProvider?.GetService<IConnectivityService>();
            // If no connectivity service is registered, this check is skipped and the request is
            // still sent; an offline result returns before any HTTP call.
            if (connectivity is not null && !await connectivity.IsServerOnlineAsync())
            {
                await _alertService.ShowAsync("Remote Site Test", "Server is offline or unreachable.", "OK");
                return;
            }

            var factory = MauiProgram.ServiceProvider!.GetRequiredService<IHttpClientFactory>();
            // The using declaration disposes this client when the handler exits, on both the
            // success and error paths.
            using var httpClient = factory.CreateClient("connectivity");

            var baseUrl = ApiConfiguration.GetApiBaseUrl();
            var request = new HttpRequestMessage(HttpMethod.Get, $"{baseUrl}/health");
            request.Headers.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 10.0; Win64; x64)");

            // A non-success status such as 404 does not throw here; it is shown as the status, so
            // only transport errors reach the catch.
            var response = await httpClient.SendAsync(request);
            await _alertService.ShowAsync("Remote Site Test", $"URL: {baseUrl}\nStatus: {response.StatusCode}", "OK");
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Remote Site Test", $"Error: {ex.Message}", "OK");
        }
    }

    private async void OnTestEmailClicked(object? sender, EventArgs e)
    {
        var button = (Button)sender!;
        // The button stays disabled while the send runs, which blocks repeat clicks; finally turns
        // it back on even when the send throws.
        button.IsEnabled = false;
        try
        {
            var email = MauiProgram.ServiceProvider!.GetRequiredService<IEmailService>();
            await email.SendAsync(
                "test.user@mail.example",
                "Test User",
                "Chakka Test Email",
                "<p>This is a test email from the CalraNex.</p><p>SMTP configuration is working correctly.</p>");
            await _alertService.ShowAsync("Email Test", "Test email sent successfully to test.user@mail.example.", "OK");
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Email Test", $"Failed to send email: {ex.Message}", "OK");
        }
        finally
        {
            button.IsEnabled = true;
        }
    }

    private async void OnRegisterClicked(object? sender, EventArgs e)
    {
        try
        {
            // A navigation failure is caught and shown as an alert so the exception does not
            // escape this async void handler.
            await Shell.Current.GoToAsync("register");
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Navigation Error", $"Could not navigate: {ex.Message}", "OK");
        }
    }

    private async void OnForgotPasswordClicked(object? sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("forgotpassword");
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Navigation Error", $"Could not navigate: {ex.Message}", "OK");
        }
    }
}
