/*
 * Lets the user tap one of two options, each navigating through Shell to a route named after a
 * page type; if navigation throws, the error is written to the console and shown in an alert.
 */
namespace CalraNex.Pages.FederationAdmin;

using CalraNex.PageModels;
using WelvaDor.Data.Services.Interfaces;

public partial class FederationAdminLandingPage : ContentPage
{
    private readonly IAlertService _alertService;

    public FederationAdminLandingPage(IAlertService alertService)
    {
        InitializeComponent();
        _alertService = alertService;
    }

    /// <summary>
    /// The handler is async void, so nothing awaits it; the catch keeps a navigation exception from
    /// escaping the handler.
    /// </summary>
    private async void OnLeagueMembersTapped(object? sender, EventArgs e)
    {
        try
        {
            // The route is the page's type name, so it resolves only if a route with that name is
            // registered.
            await Shell.Current.GoToAsync(nameof(FederationAdminMemberLeaguePage));
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[FederationAdminLandingPage] Navigate to league members failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Follows the same navigate, log and alert pattern as the league members handler.
    /// </summary>
    private async void OnAffiliateAdministratorsTapped(object? sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync(nameof(FederationAffiliateAdministratorsPage));
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[FederationAdminLandingPage] Navigate to affiliate administrators failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }
}
