/*
 * Acts as a menu page whose four tap handlers each send the user to a different absolute Shell
 * route: members, leagues, admin fixtures and password change. Each handler awaits the navigation
 * inside a try block. On failure it writes the full exception to the console and shows only its
 * message through the injected alert service.
 */
using System;
using WelvaDor.Data.Services.Interfaces;

namespace CalraNex.Pages.TechTableAdmin;

public partial class AffiliateAdminLandingPage : ContentPage
{
    private readonly IAlertService _alertService;

    public AffiliateAdminLandingPage(IAlertService alertService)
    {
        InitializeComponent();
        _alertService = alertService;
    }

    /// <summary>
    /// The try/catch matters because an exception escaping an async void handler cannot be awaited
    /// by any caller and would surface unhandled.
    /// </summary>
    private async void OnMembersTapped(object sender, EventArgs e)
    {
        try
        {
            // The leading // makes this an absolute route, so Shell replaces the navigation stack
            // rather than pushing onto it.
            await Shell.Current.GoToAsync("//affiliatemembers");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AffiliateAdminLandingPage] Navigate to members failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnTeamsTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("//affiliateleagues");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AffiliateAdminLandingPage] Navigate to teams failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnFixturesTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("//affiliateadminfixtures");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AffiliateAdminLandingPage] Navigate to fixtures failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnSettingsTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("//changepassword");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AffiliateAdminLandingPage] Navigate to settings failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }
}
