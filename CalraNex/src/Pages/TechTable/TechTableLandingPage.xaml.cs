/*
 * A landing page that, each time it appears, trims the Shell navigation stack down to the top page
 * and then routes taps on its tiles to other Shell routes. Each tap handler awaits the navigation
 * and, if it fails, writes the exception to the console and shows its message through the injected
 * alert service.
 */
using System;
using WelvaDor.Data.Services.Interfaces;
using Microsoft.Maui.Controls;

namespace CalraNex.Pages.TechTable;

public partial class TechTableLandingPage : ContentPage
{
    private readonly IAlertService _alertService;

    public TechTableLandingPage(IAlertService alertService)
    {
        InitializeComponent();
        _alertService = alertService;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // Each pass removes the entry just below the top. With four entries it removes indices
            // 2, 1 and 0 in turn, leaving only the top page, so back navigation cannot return to
            // earlier pages.
            while (Shell.Current.Navigation.NavigationStack.Count > 1)
                Shell.Current.Navigation.RemovePage(
                    Shell.Current.Navigation.NavigationStack[Shell.Current.Navigation.NavigationStack.Count - 2]);
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the page still appears.
            System.Console.WriteLine($"[TechTableLandingPage] Error clearing navigation stack: {ex.Message}");
        }
    }

    private async void OnDashboardTapped(object sender, EventArgs e)
    {
        try
        {
            // Relative routes push onto the stack; the next OnAppearing trims it again.
            await Shell.Current.GoToAsync("techtabledashboardpage");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[TechTableDashboardPage] Navigate to dashboard failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnFixturesTapped(object sender, EventArgs e)
    {
        try
        {
            await Shell.Current.GoToAsync("sharedfixturesfixturepage");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[TechTableDashboardPage] Navigate to fixtures failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }

    private async void OnSettingsTapped(object sender, EventArgs e)
    {
        try
        {
            // The leading double slash makes this an absolute route, which replaces the navigation
            // stack instead of pushing onto it.
            await Shell.Current.GoToAsync("//changepassword");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[TechTableAdminLandingPage] Navigate to settings failed: {ex}");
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
            System.Console.WriteLine($"[TechTableAdminLandingPage] Navigate to pending uploads failed: {ex}");
            await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
        }
    }
}
