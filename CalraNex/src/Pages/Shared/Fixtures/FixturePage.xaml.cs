/*
 * Code-behind for a fixtures page that binds a FixtureViewModel, reloads its fixtures whenever the
 * page appears, and turns taps and clicks into popups whose results are passed back through the
 * view model. Each async void handler catches its own exceptions and reports them through the
 * alert service, so failures never escape the event.
 */
using CommunityToolkit.Maui.Views;
using CalraNex.Pages.TechTableAdmin;
using CalraNex.PageModels.Shared.Fixtures;
using CalraNex.ViewModels.TechTableAdmin;
using WelvaDor.Data.Services.Interfaces;

namespace CalraNex.Pages.Shared.Fixtures;

public partial class FixturePage : ContentPage
{
    private readonly FixtureViewModel _viewModel;
    private readonly IAlertService _alertService;

    public FixturePage(FixtureViewModel viewModel, IAlertService alertService)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _alertService = alertService;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not only the first, so the list is refreshed when the user
        // navigates back to this page.
        await _viewModel.LoadFixturesAsync();
    }

    private async void OnAssignOfficialsTapped(object sender, EventArgs e)
    {
        // Only taps whose element is bound to an AdminFixtureItem go on; any other sender is
        // ignored without a message.
        if (sender is not BindableObject elem || elem.BindingContext is not ViewModels.TechTableAdmin.AdminFixtureItem item) return;

        try
        {
            var members = await _viewModel.GetAllMembersAsync();
            var popup = new AssignOfficialsPopup(members, item.HomeUmpireMemberId, item.AwayUmpireMemberId);
            // The popup result is cast to a nullable tuple, so a dismissal or any other return
            // type gives null and nothing is saved. Either id inside the tuple may itself be null.
            var result = await this.ShowPopupAsync(popup) as (int? HomeId, int? AwayId)?;

            if (result is null) return;

            await _viewModel.SaveOfficialsAsync(item, result.Value.HomeId, result.Value.AwayId);
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Error", $"Could not assign officials: {ex.Message}", "OK");
        }
    }

    // Scores are entered and reviewed on the fixture's scorecard, so both buttons open it.
    private void OnSubmitScoreClicked(object sender, EventArgs e) =>
        _viewModel.SelectScorecardCommand.Execute((sender as Button)?.CommandParameter as AdminFixtureItem);

    /// <summary>
    /// Evaluating uses the same scorecard path as submitting.
    /// </summary>
    private void OnEvaluateScoreClicked(object sender, EventArgs e) => OnSubmitScoreClicked(sender, e);

    private async void OnCreateFixtureClicked(object sender, EventArgs e)
    {
        try
        {
            var data = await _viewModel.GetCreateFixtureDataAsync();
            var leagues = data.Leagues;
            var affiliateLeagues = data.AffiliateLeagues;
            var calendarSeasonId = data.CurrentSeasonId;
            var venues = data.Venues;
            var leagueNameMap = data.LeagueNames;
            var affiliateNameMap = data.AffiliateNames;

            // A season id of 0 means no active season. It is checked before leagues, so this error
            // is the one reported when both are missing.
            if (calendarSeasonId == 0)
            {
                await _alertService.ShowAsync("Error", "No active calendar season found.", "OK");
                return;
            }

            if (leagues.Count == 0)
            {
                await _alertService.ShowAsync("No Leagues", "No active leagues found. Please sync data before adding fixtures.", "OK");
                return;
            }

            var popup = new TechTableFixtureCreatePopup(leagues, affiliateLeagues, venues, calendarSeasonId, leagueNameMap, affiliateNameMap);
            // Anything other than a SqliteFederationFixture, such as a cancelled popup, ends here
            // without inserting.
            if (await this.ShowPopupAsync(popup) is not WelvaDor.Data.Models.Sqlite.SqliteFederationFixture fixture) return;

            await _viewModel.InsertFixtureAsync(fixture);
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Error", $"Could not add fixture: {ex.Message}", "OK");
        }
    }
}
