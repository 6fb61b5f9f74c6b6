/*
 * Hosts the team manager or coach landing page, whose tap handlers each open another page, mostly
 * by Shell route navigation. Any navigation failure is written to the console and shown to the
 * user through the injected alert service, so taps never fail silently.
 */
using WelvaDor.Data.Services.Interfaces;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Extensions.DependencyInjection;

namespace CalraNex.Pages.TeamManagerCoach;

public partial class TeamManagerCoachLandingPage : ContentPage
{
    /// <summary>
    /// Used only in the catch blocks, to show a failed navigation's exception message to the user.
    /// </summary>
    private readonly IAlertService _alertService;

    public TeamManagerCoachLandingPage(IAlertService alertService)
    {
        InitializeComponent();
        _alertService = alertService;
    }

    /// <summary>
    /// Handlers are async void, so an escaping exception would be raised on the UI synchronization
    /// context with no caller to catch it; each handler therefore wraps its whole navigation in
    /// try/catch.
    /// </summary>
    private async void OnDashboardTapped(object? sender, EventArgs e)
    {
        try
        {
            // A relative route is resolved against the current Shell location, so the target page
            // is pushed onto the current navigation stack.
            await Shell.Current.GoToAsync("techtableadmindashboard");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TeamManagerCoachLandingPage] Navigate to dashboard failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnOfficialsTapped(object? sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("federationofficials");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TeamManagerCoachLandingPage] Navigate to officials failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnFixturesTapped(object? sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("teammanagercoachfixtures");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TeamManagerCoachLandingPage] Navigate to fixtures failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnSettingsTapped(object? sender, EventArgs e)
    {
        try
        {
            // The leading "//" makes this an absolute route, so Shell replaces the current
            // navigation stack instead of pushing onto it.
            await Shell.Current.GoToAsync("//changepassword");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TeamManagerCoachLandingPage] Navigate to settings failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnPendingUploadsTapped(object? sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("techtableadminpendinguploads");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TeamManagerCoachLandingPage] Navigate to pending uploads failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnOtpTapped(object? sender, EventArgs e)
    {
        try
        {
            // "setotp" is a Settings item only for TechTable and umpire users, so the page is
            // built as that item builds it and pushed.
            var page = MauiProgram.ServiceProvider.GetRequiredService<SetOtpPage>();
            // The page model is assigned before the push, so the page's bindings already have
            // their source when it first appears.
            page.BindingContext = MauiProgram.ServiceProvider.GetRequiredService<PageModels.SetOtpPageModel>();
            await Shell.Current.Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TeamManagerCoachLandingPage] Navigate to OTP failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }
}
