/*
 * Builds the member landing page around an injected page model, which becomes the binding context
 * and is asked to load each time the page appears. It also defines, in code, a row template for
 * league statistics: a four-column grid with a truncating league name and three bold, centred
 * numeric labels, each coloured for light and dark themes.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CalraNex.Models;
using CalraNex.PageModels;
using Microsoft.Maui.Graphics;
namespace CalraNex.Pages;

public partial class MemberLandingPage : ContentPage
{
    public MemberLandingPage(MemberLandingPageModel pageModel)
    {
        InitializeComponent();
        // OnAppearing casts BindingContext back to MemberLandingPageModel, so assigning a
        // different type later would make that cast throw.
        BindingContext = pageModel;
    }

    // Loads the signed-in member's profile each time the page shows; a sync reloads it too.
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The page is already visible while this await runs, so the bound values fill in once
        // LoadAsync completes.
        await ((MemberLandingPageModel)BindingContext).LoadAsync();
    }

    /// <summary>
    /// The lambda runs once per created item, so each row gets its own grid and labels bound to
    /// that item's LeagueStatRow.
    /// </summary>
    private static DataTemplate CreateLeagueStatRowTemplate() => new DataTemplate(() =>
    {
        // The name column takes whatever width remains. For example, at 300 wide, 168 fixed plus
        // 12 spacing leaves 120 for the name.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(56)),
                new ColumnDefinition(new GridLength(56)),
                new ColumnDefinition(new GridLength(56))),
            ColumnSpacing = 4,
            Padding = new Thickness(0, 6)
        };

        var leagueNameLabel = new Label
        {
            FontSize = 12,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        leagueNameLabel.SetBinding(Label.TextProperty, nameof(LeagueStatRow.LeagueName));
        // The first colour applies in the light theme and the second in the dark theme.
        leagueNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
        grid.Add(leagueNameLabel, 0);

        var matchesPlayedLabel = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };
        matchesPlayedLabel.SetBinding(Label.TextProperty, nameof(LeagueStatRow.MatchesPlayed));
        matchesPlayedLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#2563EB"), Color.FromArgb("#60A5FA"));
        grid.Add(matchesPlayedLabel, 1);

        var goalsScoredLabel = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };
        goalsScoredLabel.SetBinding(Label.TextProperty, nameof(LeagueStatRow.GoalsScored));
        goalsScoredLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#16A34A"), Color.FromArgb("#4ADE80"));
        grid.Add(goalsScoredLabel, 2);

        var penaltiesAwardedLabel = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center
        };
        penaltiesAwardedLabel.SetBinding(Label.TextProperty, nameof(LeagueStatRow.PenaltiesAwarded));
        penaltiesAwardedLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#CA8A04"), Color.FromArgb("#FDE047"));
        grid.Add(penaltiesAwardedLabel, 3);

        return grid;
    });
}
