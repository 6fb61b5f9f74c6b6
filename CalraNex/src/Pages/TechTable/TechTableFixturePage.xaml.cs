/*
 * Shows the fixture list, reloading it each time the page appears, and adds fixtures through a
 * popup. Clicking create fetches leagues, affiliates, the active season, venues and display maps
 * from the view model. It checks that a season and at least one active league exist, opens the
 * popup, and inserts the returned fixture.
 */
using CalraNex.ViewModels.TechTableAdmin;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using CommunityToolkit.Maui.Views;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixturePage : ContentPage
{
    private readonly TechTableAdminFixtureViewModel _viewModel;
    private readonly IAlertService _alertService;

    public TechTableFixturePage(
        TechTableAdminFixtureViewModel viewModel,
        IAlertService alertService)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _alertService = alertService;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not just the first, so the list is refreshed after returning
        // to the page.
        await _viewModel.LoadFixturesCommand.ExecuteAsync(null);
    }

    private async void OnCreateFixtureClicked(object sender, EventArgs e)
    {
        // The handler is async void, so any exception must be caught here and shown as an alert.
        try
        {
            var (activeLeagues, allAffiliates, activeCalendarSeasonId, venues, calendarDisplayMap, seasonDisplayMap)
                = await _viewModel.GetCreateFixtureDataAsync();

            // A season id of zero is taken to mean that no season is active.
            if (activeCalendarSeasonId == 0)
            {
                await _alertService.ShowAsync("Error", "No active calendar season found.", "OK");
                return;
            }

            if (activeLeagues.Count == 0)
            {
                await _alertService.ShowAsync("No Leagues",
                    "No active leagues found. Please sync data before adding fixtures.", "OK");
                return;
            }

            var popup = new TechTableFixtureCreatePopup(
                activeLeagues, allAffiliates, venues, activeCalendarSeasonId, calendarDisplayMap, seasonDisplayMap);

            var result = await this.ShowPopupAsync<TechTableFixtureCreatePopup>(popup);

            // Any result other than a fixture, such as a dismissed popup, ends the handler without
            // inserting anything.
            if (result is not SqliteFederationFixture fixture)
                return;

            await _viewModel.InsertFixtureAsync(fixture);
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Error", $"Could not add fixture: {ex.Message}", "OK");
        }
    }
}
