/*
 * Defines a content page whose constructor receives a dashboard page model and makes it the
 * binding context, so bindings declared in the page's markup read from that model. The nested
 * class builds, entirely in code, the visual card used as a data template. Each card shows the
 * league, home and away sides, date and time with a status badge, and the two umpires. A score row
 * is added too, but it shows only when the bound item reports a result. Every value on the card
 * comes from string binding paths against the item the card is bound to, so the item must expose
 * properties with those exact names.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
#nullable disable
namespace CalraNex.Pages.Umpire;

public partial class UmpireDashboardPage : global::Microsoft.Maui.Controls.ContentPage
{
    public UmpireDashboardPage(CalraNex.PageModels.Umpire.UmpireDashboardPageModel pageModel)
    {
        // InitializeComponent runs before BindingContext is set, so the markup's controls already
        // exist when the model is attached and their bindings resolve against it immediately.
        InitializeComponent();
        BindingContext = pageModel;
    }

    private sealed partial class ajz
    {
        /// <summary>
        /// Each call builds a fresh control tree, so no two items share controls. Only the root
        /// border is returned; the child bindings pick up its inherited BindingContext. A path that
        /// matches no property on the item fails without an exception, and that label is left
        /// empty.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var card = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8.0, 8.0, 8.0, 8.0) },
                StrokeThickness = 1.0,
                Padding = new Thickness(12.0),
                Margin = new Thickness(0.0, 0.0, 0.0, 8.0)
            };
            // SetAppTheme takes the light-theme value first and the dark-theme value second, and
            // swaps between them when the app theme changes at runtime.
            card.SetAppTheme<Brush>(Border.StrokeProperty,
                new SolidColorBrush(Color.FromArgb("#E5E7EB")),
                new SolidColorBrush(Color.FromArgb("#2D3748")));
            card.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#F9FAFB"), Color.FromArgb("#111827"));

            var content = new VerticalStackLayout { Spacing = 8.0 };

            // The league label's text color is set once as a fixed Color, so unlike the other
            // labels it does not change with the light or dark theme.
            var leagueLabel = new Label
            {
                FontSize = 11.0,
                FontAttributes = FontAttributes.Bold,
                TextColor = new Color(0.9607843f, 0.61960787f, 0.043137256f, 1f)
            };
            leagueLabel.SetBinding(Label.TextProperty, "FederationFixtureLeagueName");
            content.Children.Add(leagueLabel);

            var teamsStack = new VerticalStackLayout { Spacing = 2.0 };

            var homeTeamLabel = new Label { FontSize = 13.0, FontAttributes = FontAttributes.Bold };
            homeTeamLabel.SetBinding(Label.TextProperty, "HomeAffiliateName");
            homeTeamLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
            teamsStack.Children.Add(homeTeamLabel);

            // The "vs" text is a literal rather than a binding, so it appears even when both team
            // names are empty.
            var versusLabel = new Label { Text = "vs", FontSize = 11.0 };
            versusLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#64748B"), Color.FromArgb("#94A3B8"));
            teamsStack.Children.Add(versusLabel);

            var awayTeamLabel = new Label { FontSize = 13.0, FontAttributes = FontAttributes.Bold };
            awayTeamLabel.SetBinding(Label.TextProperty, "AwayAffiliateName");
            awayTeamLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
            teamsStack.Children.Add(awayTeamLabel);

            content.Children.Add(teamsStack);

            // Two star columns split the width equally, with date and time on the left and the
            // status badge right-aligned on the right.
            var scheduleGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)),
                ColumnSpacing = 8.0
            };

            var dateTimeLabel = new Label { FontSize = 11.0 };
            Grid.SetColumn(dateTimeLabel, 0);
            dateTimeLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#374151"), Color.FromArgb("#D1D5DB"));
            var dateSpan = new Span { FontAttributes = FontAttributes.Bold };
            dateSpan.SetBinding(Span.TextProperty, "DateText");
            var timeSpan = new Span();
            timeSpan.SetBinding(Span.TextProperty, "TimeText");
            // Date, a literal space and time sit in one FormattedString, so they wrap as a single
            // text while only the date is bold. For example, "Sat" and "14:00" render as "Sat
            // 14:00".
            var dateTimeText = new FormattedString();
            dateTimeText.Spans.Add(dateSpan);
            dateTimeText.Spans.Add(new Span { Text = " " });
            dateTimeText.Spans.Add(timeSpan);
            dateTimeLabel.FormattedText = dateTimeText;
            scheduleGrid.Children.Add(dateTimeLabel);

            var statusLabel = new Label { FontSize = 11.0, HorizontalTextAlignment = TextAlignment.End };
            Grid.SetColumn(statusLabel, 1);
            statusLabel.SetBinding(Label.TextProperty, "FixtureStatusBadgeText");
            statusLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#374151"), Color.FromArgb("#D1D5DB"));
            scheduleGrid.Children.Add(statusLabel);

            content.Children.Add(scheduleGrid);

            var umpiresGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)),
                ColumnSpacing = 8.0
            };

            var homeUmpireLabel = new Label { FontSize = 10.0 };
            Grid.SetColumn(homeUmpireLabel, 0);
            // stringFormat wraps the bound value, so an umpire named "A" renders as "Home: A".
            homeUmpireLabel.SetBinding(Label.TextProperty, "HomeUmpireName", stringFormat: "Home: {0}");
            homeUmpireLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#64748B"), Color.FromArgb("#94A3B8"));
            umpiresGrid.Children.Add(homeUmpireLabel);

            var awayUmpireLabel = new Label { HorizontalTextAlignment = TextAlignment.End, FontSize = 10.0 };
            Grid.SetColumn(awayUmpireLabel, 1);
            awayUmpireLabel.SetBinding(Label.TextProperty, "AwayUmpireName", stringFormat: "Away: {0}");
            awayUmpireLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#64748B"), Color.FromArgb("#94A3B8"));
            umpiresGrid.Children.Add(awayUmpireLabel);

            content.Children.Add(umpiresGrid);

            var resultGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)),
                ColumnSpacing = 8.0
            };
            // Binding IsVisible on the grid hides the whole score row, labels included, whenever
            // HasResult is false. The spans inside it stay bound even while the row is hidden.
            resultGrid.SetBinding(VisualElement.IsVisibleProperty, "HasResult");

            var scoreLabel = new Label { FontSize = 11.0 };
            Grid.SetColumn(scoreLabel, 0);
            scoreLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
            var homeScoreSpan = new Span { FontAttributes = FontAttributes.Bold };
            homeScoreSpan.SetBinding(Span.TextProperty, "HomeScore");
            var awayScoreSpan = new Span { FontAttributes = FontAttributes.Bold };
            awayScoreSpan.SetBinding(Span.TextProperty, "AwayScore");
            // The two bold score spans are joined by a literal " - ", so HomeScore 2 and AwayScore
            // 1 render as "2 - 1".
            var scoreText = new FormattedString();
            scoreText.Spans.Add(homeScoreSpan);
            scoreText.Spans.Add(new Span { Text = " - " });
            scoreText.Spans.Add(awayScoreSpan);
            scoreLabel.FormattedText = scoreText;
            resultGrid.Children.Add(scoreLabel);

            content.Children.Add(resultGrid);

            // The border is returned as object, which is the type this method's signature
            // declares.
            card.Content = content;
            return card;
        }
    }
}
