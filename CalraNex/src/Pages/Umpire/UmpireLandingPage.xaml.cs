/*
 * Lets an umpire reach other screens: each tap handler asks Shell to navigate to a registered
 * route, and any failure is logged to the console and shown through the injected alert service.
 */
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Interfaces;

namespace CalraNex.Pages.Umpire;

/// <summary>
/// Landing/menu page for Umpire accounts.
/// Shows navigation shortcuts to the key Umpire features.
/// </summary>
public partial class UmpireLandingPage : ContentPage
{
    /// <summary>
    /// Used only to report navigation failures to the user.
    /// </summary>
    private readonly IAlertService _alertService;

    public UmpireLandingPage(IAlertService alertService)
    {
        // Builds the XAML-defined UI, where the tap events are attached to the handlers below.
        InitializeComponent();
        _alertService = alertService;
    }

    // Navigation handlers

    private async void OnDashboardTapped(object sender, EventArgs e)
    {
        // These handlers are async void, so an escaping exception could not be awaited by the
        // caller and would surface as unhandled; catching here contains it.
        try
        {
            await Shell.Current.GoToAsync("umpiredashboard");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[UmpireLandingPage] Navigate to dashboard failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnFixturesTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("umpirefixtures");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[UmpireLandingPage] Navigate to fixtures failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnPendingUploadsTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("techtableadminpendinguploads");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[UmpireLandingPage] Navigate to pending uploads failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnSettingsTapped(object sender, EventArgs e)
    {
        try
        {
            // The leading double slash makes this an absolute Shell route, replacing the
            // navigation stack instead of pushing onto it like the relative routes above.
            await Shell.Current.GoToAsync("//changepassword");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[UmpireLandingPage] Navigate to settings failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }
}
