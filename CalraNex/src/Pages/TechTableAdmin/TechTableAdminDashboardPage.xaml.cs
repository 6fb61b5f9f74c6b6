/*
 * Builds a dashboard page entirely in code: a season header, stat cards for members, officials,
 * teams and fixtures, gender counts, a race breakdown and a per-player card tally for a chosen
 * date range. Every value comes from a string binding path against the page model set as
 * BindingContext, so the page holds no data of its own. Small static factories build the repeated
 * pieces: cards, stat stacks, labels and the two list row templates. Most colors go through
 * SetThemeColor, which gives them light and dark variants. The whole stack sits in a RefreshView
 * whose spinner follows IsBusy and whose pull runs RefreshCommand.
 */
namespace CalraNex.Pages.TechTableAdmin;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TechTableAdminDashboardPage : ContentPage
{
    public TechTableAdminDashboardPage(CalraNex.PageModels.TechTableAdmin.TechTableAdminDashboardPageModel pageModel)
    {
        // This must run before BindingContext is assigned, because it creates every bound view and
        // reads Resources for the converter. Bindings made here stay empty until the next line
        // supplies the source.
        InitializeComponent();
        // Setting the context once, after the tree exists, passes it down to every child. The
        // CollectionView rows are the exception: they bind to their own items instead.
        BindingContext = pageModel;
    }

    /// <summary>
    /// Builds the page in code; every binding path resolves against the page's BindingContext, so
    /// renaming a view-model property leaves that value blank without an error.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Dashboard";

        var content = new VerticalStackLayout { Padding = new Thickness(20), Spacing = 20 };

        // Season header
        var seasonCaption = new Label { Text = "Current Season", FontSize = 12 };
        SetThemeColor(seasonCaption, Label.TextColorProperty, "#64748B", "#94A3B8");
        var seasonName = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        seasonName.SetBinding(Label.TextProperty, "CurrentSeasonName");
        SetThemeColor(seasonName, Label.TextColorProperty, "#1E293B", "#FFFFFF");
        var seasonHeader = new VerticalStackLayout { Spacing = 2 };
        seasonHeader.Children.Add(seasonCaption);
        seasonHeader.Children.Add(seasonName);
        content.Children.Add(seasonHeader);

        // Members and officials
        var peopleRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 12
        };
        peopleRow.Add(CreateCard(CreateStatContent("\uF5A9", "#3B82F6", "#60A5FA", "TotalMembers", CreateCaptionLabel("Total Members"))), 0);
        peopleRow.Add(CreateCard(CreateStatContent("\uEAC6", "#8B5CF6", "#A78BFA", "OfficialsCount", CreateCaptionLabel("Officials"))), 1);
        content.Children.Add(peopleRow);

        // Teams and fixtures
        var competitionRow = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 12
        };
        competitionRow.Add(CreateCard(CreateStatContent("\uF5B9", "#10B981", "#34D399", "TeamsCount", CreateCaptionLabel("Teams"))), 0);

        var upcomingSpan = new Span { FontAttributes = FontAttributes.Bold };
        upcomingSpan.SetBinding(Span.TextProperty, "UpcomingFixturesCount");
        SetThemeColor(upcomingSpan, Span.TextColorProperty, "#F59E0B", "#FBBF24");
        var fixturesText = new FormattedString();
        fixturesText.Spans.Add(new Span { Text = "Fixtures (" });
        fixturesText.Spans.Add(upcomingSpan);
        fixturesText.Spans.Add(new Span { Text = " upcoming)" });
        var fixturesCaption = new Label { FontSize = 12, FormattedText = fixturesText };
        SetThemeColor(fixturesCaption, Label.TextColorProperty, "#64748B", "#94A3B8");

        var fixturesCard = CreateCard(CreateStatContent("\uE24F", "#F59E0B", "#FBBF24", "FixturesCount", fixturesCaption));
        var fixturesTap = new TapGestureRecognizer();
        fixturesTap.SetBinding(
            TapGestureRecognizer.CommandProperty,
            new Binding(
                "BindingContext.NavigateToFixturesCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
        fixturesCard.GestureRecognizers.Add(fixturesTap);
        competitionRow.Add(fixturesCard, 1);
        content.Children.Add(competitionRow);

        // Members by gender
        var genderGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            ColumnSpacing = 12
        };
        genderGrid.Add(CreateGenderColumn("FemaleMembers", "#EC4899", "#F472B6", "Female"), 0);
        genderGrid.Add(CreateGenderColumn("MaleMembers", "#3B82F6", "#60A5FA", "Male"), 1);
        var genderContent = new VerticalStackLayout { Spacing = 12 };
        genderContent.Children.Add(CreateHeadingLabel("Members by Gender"));
        genderContent.Children.Add(genderGrid);
        content.Children.Add(CreateCard(genderContent));

        // Members by race
        var raceList = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            ItemTemplate = new DataTemplate(LoadRaceCountTemplate)
        };
        raceList.SetBinding(ItemsView.ItemsSourceProperty, "RaceCounts");
        var raceContent = new VerticalStackLayout { Spacing = 12 };
        raceContent.Children.Add(CreateHeadingLabel("Members by Race"));
        raceContent.Children.Add(raceList);
        content.Children.Add(CreateCard(raceContent));

        // Cards this season
        var cardsContent = new VerticalStackLayout { Spacing = 12 };
        cardsContent.Children.Add(CreateHeadingLabel("Cards This Season"));

        var dateRange = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        var startPicker = new DatePicker { Format = "dd MMM yyyy", MinimumDate = new DateTime(2000, 1, 1), FontSize = 12 };
        startPicker.SetBinding(DatePicker.DateProperty, "CardStartDate");
        startPicker.SetBinding(DatePicker.MaximumDateProperty, "CardEndDate");
        dateRange.Add(startPicker, 0);

        var toLabel = new Label { Text = "to", VerticalOptions = LayoutOptions.Center, FontSize = 12 };
        SetThemeColor(toLabel, Label.TextColorProperty, "#64748B", "#94A3B8");
        dateRange.Add(toLabel, 1);

        var endPicker = new DatePicker { Format = "dd MMM yyyy", FontSize = 12 };
        endPicker.SetBinding(DatePicker.DateProperty, "CardEndDate");
        endPicker.SetBinding(DatePicker.MinimumDateProperty, "CardStartDate");
        dateRange.Add(endPicker, 2);

        var goButton = new Button
        {
            Text = "Go",
            FontSize = 12,
            Padding = new Thickness(12, 6),
            TextColor = Colors.White,
            CornerRadius = 8
        };
        goButton.SetBinding(Button.CommandProperty, "FilterCardsCommand");
        SetThemeColor(goButton, VisualElement.BackgroundColorProperty, "#3B82F6", "#60A5FA");
        dateRange.Add(goButton, 3);
        cardsContent.Children.Add(dateRange);

        var cardsHeader = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8,
            Padding = new Thickness(0, 0, 0, 4)
        };
        cardsHeader.SetBinding(VisualElement.IsVisibleProperty, "HasCardData");
        var playerHeader = new Label { Text = "Player", FontSize = 11, FontAttributes = FontAttributes.Bold };
        SetThemeColor(playerHeader, Label.TextColorProperty, "#64748B", "#94A3B8");
        cardsHeader.Add(playerHeader, 0);
        cardsHeader.Add(CreateCardHeaderLabel("🟨"), 1);
        cardsHeader.Add(CreateCardHeaderLabel("🟢"), 2);
        cardsHeader.Add(CreateCardHeaderLabel("🔴"), 3);
        cardsContent.Children.Add(cardsHeader);

        var divider = new BoxView { HeightRequest = 1 };
        divider.SetBinding(VisualElement.IsVisibleProperty, "HasCardData");
        SetThemeColor(divider, VisualElement.BackgroundColorProperty, "#E2E8F0", "#334155");
        cardsContent.Children.Add(divider);

        var cardList = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            ItemTemplate = new DataTemplate(LoadMemberCardTemplate)
        };
        cardList.SetBinding(ItemsView.ItemsSourceProperty, "MemberCardSummaries");
        cardList.SetBinding(VisualElement.IsVisibleProperty, "HasCardData");
        cardsContent.Children.Add(cardList);

        var noCardsLabel = new Label
        {
            Text = "No card events found for the selected date range.",
            FontSize = 13,
            HorizontalOptions = LayoutOptions.Center
        };
        SetThemeColor(noCardsLabel, Label.TextColorProperty, "#64748B", "#94A3B8");
        noCardsLabel.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("HasCardData", converter: FindConverter("InvertedBoolConverter")));
        cardsContent.Children.Add(noCardsLabel);
        content.Children.Add(CreateCard(cardsContent));

        var refreshView = new RefreshView { Content = new ScrollView { Content = content } };
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy");
        refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");

        Content = refreshView;
    }

    /// <summary>
    /// Border stroke takes a Brush rather than a Color, so it uses SetAppTheme with brushes instead
    /// of SetThemeColor.
    /// </summary>
    private static Border CreateCard(View content)
    {
        var card = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            StrokeThickness = 1,
            Padding = new Thickness(16),
            Content = content
        };
        // The first brush applies in the light theme and the second in the dark theme.
        card.SetAppTheme<Brush>(
            Border.StrokeProperty,
            new SolidColorBrush(Color.FromArgb("#CBD5E1")),
            new SolidColorBrush(Color.FromArgb("#334155")));
        SetThemeColor(card, VisualElement.BackgroundColorProperty, "#FFFFFF", "#1E293B");
        return card;
    }

    /// <summary>
    /// The icon is a disabled ImageButton, so it shows the glyph but never takes taps; a tap on the
    /// fixtures card reaches the card's own recognizer.
    /// </summary>
    private static VerticalStackLayout CreateStatContent(string glyph, string iconLight, string iconDark, string countPath, View caption)
    {
        // Size 28 inside the 36-by-36 button below leaves a small margin around the glyph.
        var iconSource = new FontImageSource { Glyph = glyph, FontFamily = "FluentUI", Size = 28 };
        // The theme color goes on the image source, not the button, because the glyph is tinted by
        // FontImageSource.Color.
        SetThemeColor(iconSource, FontImageSource.ColorProperty, iconLight, iconDark);
        var icon = new ImageButton
        {
            BackgroundColor = Colors.Transparent,
            WidthRequest = 36,
            HeightRequest = 36,
            HorizontalOptions = LayoutOptions.Start,
            IsEnabled = false,
            Source = iconSource
        };

        // The bound value is shown through its string form, so an int count of 42 appears as 42.
        var count = new Label { FontSize = 28, FontAttributes = FontAttributes.Bold };
        count.SetBinding(Label.TextProperty, countPath);
        SetThemeColor(count, Label.TextColorProperty, "#1E293B", "#FFFFFF");

        // The stack runs top to bottom: icon, then count, then caption.
        var stack = new VerticalStackLayout { Spacing = 6 };
        stack.Children.Add(icon);
        stack.Children.Add(count);
        stack.Children.Add(caption);
        return stack;
    }

    private static VerticalStackLayout CreateGenderColumn(string countPath, string light, string dark, string caption)
    {
        // The count takes the caller's color pair, for example pink shades for the Female column,
        // while the caption stays in the shared gray.
        var count = new Label { FontSize = 22, FontAttributes = FontAttributes.Bold };
        count.SetBinding(Label.TextProperty, countPath);
        SetThemeColor(count, Label.TextColorProperty, light, dark);

        var stack = new VerticalStackLayout { Spacing = 2 };
        stack.Children.Add(count);
        stack.Children.Add(CreateCaptionLabel(caption));
        return stack;
    }

    /// <summary>
    /// One RaceCount row: the race on the left, its member count on the right.
    /// </summary>
    private static object LoadRaceCountTemplate()
    {
        // The CollectionView calls this factory for each row it realizes, so these paths resolve
        // against one list item rather than the page model.
        var race = new Label { FontSize = 14 };
        race.SetBinding(Label.TextProperty, "Race");
        var count = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.End };
        count.SetBinding(Label.TextProperty, "Count");
        // The Star column takes the leftover width and the Auto column fits the count, which
        // pushes each count to the right edge.
        var row = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        row.Add(race, 0);
        row.Add(count, 1);
        return row;
    }

    /// <summary>
    /// One MemberCardSummary row, in the columns of the cards header: player, yellow, green, red.
    /// </summary>
    private static object LoadMemberCardTemplate()
    {
        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto)
            }
        };
        var name = new Label { FontSize = 14 };
        name.SetBinding(Label.TextProperty, "MemberName");
        row.Add(name, 0);
        // This order must match the header emoji order. Because i + 1 skips the name column, i = 0
        // puts YellowCards in column 1 and i = 2 puts RedCards in column 3.
        string[] paths = { "YellowCards", "GreenCards", "RedCards" };
        for (var i = 0; i < paths.Length; i++)
        {
            // Reusing the header factory gives each cell the same 32 width as its emoji header.
            // The empty text is replaced by the binding.
            var cell = CreateCardHeaderLabel(string.Empty);
            cell.SetBinding(Label.TextProperty, paths[i]);
            row.Add(cell, i + 1);
        }
        return row;
    }

    private static Label CreateCaptionLabel(string text)
    {
        var label = new Label { Text = text, FontSize = 12 };
        SetThemeColor(label, Label.TextColorProperty, "#64748B", "#94A3B8");
        return label;
    }

    private static Label CreateHeadingLabel(string text)
    {
        var label = new Label { Text = text, FontSize = 14, FontAttributes = FontAttributes.Bold };
        SetThemeColor(label, Label.TextColorProperty, "#1E293B", "#FFFFFF");
        return label;
    }

    /// <summary>
    /// The fixed width of 32 keeps the card-count columns of the header aligned with the rows
    /// below.
    /// </summary>
    private static Label CreateCardHeaderLabel(string text) =>
        new Label { Text = text, FontSize = 14, HorizontalOptions = LayoutOptions.Center, WidthRequest = 32 };

    /// <summary>
    /// Both colors are parsed with Color.FromArgb, so each must be a valid hex color string.
    /// </summary>
    private static void SetThemeColor(BindableObject target, BindableProperty property, string light, string dark) =>
        target.SetAppThemeColor(property, Color.FromArgb(light), Color.FromArgb(dark));

    /// <summary>
    /// Page resources are searched first, then application resources. A missing key or a
    /// non-converter value gives null, and the no-cards label then binds HasCardData without
    /// inverting it.
    /// </summary>
    private IValueConverter? FindConverter(string key)
    {
        // Both lookups write the same value variable. When Application.Current is null, the ??
        // false makes the second lookup count as a miss.
        if (Resources.TryGetValue(key, out var value)
            || (Application.Current?.Resources.TryGetValue(key, out value) ?? false))
        {
            // The as cast turns a value of the wrong type into null instead of throwing.
            return value as IValueConverter;
        }

        return null;
    }
}
