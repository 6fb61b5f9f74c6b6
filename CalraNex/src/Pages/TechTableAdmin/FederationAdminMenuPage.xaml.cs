/*
 * A menu page whose tap handlers each send the user to another page through Shell navigation.
 * There is one handler per menu entry, and they all follow the same pattern. Each handler awaits
 * GoToAsync. If it throws, the handler writes the full exception to the console and shows its
 * message through the injected alert service. Nothing else is shared between the handlers except
 * that service.
 */
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Pages.FederationAdmin;

namespace CalraNex.Pages.TechTableAdmin;

public partial class FederationAdminMenuPage : ContentPage
{
    /// <summary>
    /// Used only to report navigation failures to the user.
    /// </summary>
    private readonly IAlertService _alertService;

    public FederationAdminMenuPage(IAlertService alertService)
    {
        InitializeComponent();
        _alertService = alertService;
    }

    /// <summary>
    /// Being async void, an exception here would escape to the UI thread rather than to a caller,
    /// so each handler catches everything itself.
    /// </summary>
    private async void OnMembersTapped(object sender, EventArgs e)
    {
        try
        {
            // The leading "//" makes this an absolute route, which replaces the current navigation
            // stack instead of pushing onto it.
            await Shell.Current.GoToAsync("//federationadminmembers");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationAdminMenuPage] Navigate to members failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnAffiliateLeaguesTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("//federationaffiliateleagues");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationAdminMenuPage] Navigate to affiliate leagues failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnMemberLeagueTapped(object sender, EventArgs e)
    {
        try
        {
            // Unlike the other handlers, this uses a relative route named after the page type, so
            // the page is pushed on top of the menu and back navigation returns here.
            await Shell.Current.GoToAsync(nameof(FederationAdminMemberLeaguePage));
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationAdminMenuPage] Navigate to member leagues failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnBroadcastsTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("//federationbroadcasts");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationAdminMenuPage] Navigate to broadcasts failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnAffiliateAdminsTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("//federationaffiliateadministrators");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationAdminMenuPage] Navigate to affiliate administrators failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnSettingsTapped(object sender, EventArgs e)
    {
        try
        {
            // The settings entry leads to the change-password route.
            await Shell.Current.GoToAsync("//changepassword");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationAdminMenuPage] Navigate to settings failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }
}
