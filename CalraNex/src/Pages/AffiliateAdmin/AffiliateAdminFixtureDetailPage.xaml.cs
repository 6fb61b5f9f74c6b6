/*
 * A code-built fixture detail screen lays out a five-row grid: status messages, a home-versus-away
 * header, a two-tab selector, the team sheets and the add-member actions. Every element is bound
 * by string path to the fixture detail view model set as BindingContext, so what shows, what is
 * enabled and what runs all come from that view model's properties and commands. Home and away
 * panels and lists share the same grid cells and are told apart only by visibility bindings. Each
 * member row's Remove button reaches back through the page to the view model's delete commands,
 * and the sheets are reloaded whenever the page appears.
 */
using CalraNex.Data;
using CalraNex.PageModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminFixtureDetailPage : ContentPage
{
    /// <summary>
    /// Shared by the header's date label and every team-panel caption, so both read as secondary
    /// text in one tone.
    /// </summary>
    private static readonly Color CaptionColor = Color.FromArgb("#93C5FD");
    private static readonly Color TeamPanelColor = Color.FromArgb("#0F2742");

    /// <summary>
    /// Assigned at the start of InitializeComponent and later handed to CreateMemberItem as a
    /// binding source, so rows whose own BindingContext is a member can still reach the page's view
    /// model; null! only silences the nullable warning until that assignment.
    /// </summary>
    private AffiliateAdminFixtureDetailPage ThisPage = null!;

    /// <summary>
    /// The tree is built before BindingContext is set; every binding is path-based and resolves
    /// once the view model is attached here.
    /// </summary>
    public AffiliateAdminFixtureDetailPage(CalraNex.ViewModels.AffiliateAdmin.AffiliateAdminFixtureDetailViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;
    }

    /// <summary>
    /// Reloads the team sheets on every appearance, as the tech-table detail page does, so a player
    /// chosen or provisioned on another page shows on return.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Refreshes only when the context is the expected view model type; with any other context
        // the page shows whatever is already bound.
        if (BindingContext is CalraNex.ViewModels.AffiliateAdmin.AffiliateAdminFixtureDetailViewModel vm)
            await vm.RefreshFixtureMembersAsync();
    }

    /// <summary>
    /// Each Create method sets its own Grid.Row on the element it returns, so placement comes from
    /// those calls rather than the order of Add; row 3 is the only Star row and gets the height
    /// left over for the member lists.
    /// </summary>
    private void InitializeComponent()
    {
        ThisPage = this;
        Title = "Fixture Detail";

        var root = new Grid
        {
            Padding = new Thickness(15),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto))
        };

        root.Add(CreateStatusArea());
        root.Add(CreateFixtureHeader());
        root.Add(CreateTabBar());
        root.Add(CreateMembersArea());
        root.Add(CreateActionArea());

        Content = root;
    }

    /// <summary>
    /// The busy indicator, status text and signed-off banner each have their own visibility
    /// binding, so more than one can show at once.
    /// </summary>
    private StackLayout CreateStatusArea()
    {
        var statusArea = new StackLayout { Spacing = 5, Margin = new Thickness(0, 0, 0, 8) };
        Grid.SetRow(statusArea, 0);

        var busyIndicator = new ActivityIndicator();
        // IsBusy drives both spinning and visibility so the indicator takes up no space while
        // idle.
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
        statusArea.Add(busyIndicator);

        var statusLabel = new Label
        {
            TextColor = Colors.OrangeRed,
            HorizontalOptions = LayoutOptions.Center
        };
        statusLabel.SetBinding(Label.TextProperty, "StatusMessage");
        statusLabel.SetBinding(VisualElement.IsVisibleProperty, "HasStatusMessage");
        statusArea.Add(statusLabel);

        var signedOffBanner = new Border
        {
            BackgroundColor = Color.FromArgb("#15803D"),
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            Stroke = Brush.Transparent,
            Padding = new Thickness(12, 8),
            Content = new Label
            {
                Text = "🔒  This fixture has been signed off and is now locked for editing.",
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 13,
                HorizontalOptions = LayoutOptions.Center
            }
        };
        // Only the banner's visibility depends on IsSignedOff; editing controls elsewhere follow
        // their own bindings.
        signedOffBanner.SetBinding(VisualElement.IsVisibleProperty, "IsSignedOff");
        statusArea.Add(signedOffBanner);

        return statusArea;
    }

    private Border CreateFixtureHeader()
    {
        // Star, Auto, Star columns give both team names equal halves and keep "vs" centred between
        // them, however long either name is.
        var teams = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star))
        };
        // Row 0 of the inner header grid; the date label takes row 1 and the whole Border sits in
        // row 1 of the page grid.
        Grid.SetRow(teams, 0);

        var homeLabel = new Label
        {
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            FontSize = 16,
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetColumn(homeLabel, 0);
        homeLabel.SetBinding(Label.TextProperty, "Fixture.HomeLeagueName");
        teams.Add(homeLabel);

        var versusLabel = new Label
        {
            Text = "vs",
            TextColor = Color.FromArgb("#B0B0B0"),
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(versusLabel, 1);
        teams.Add(versusLabel);

        var awayLabel = new Label
        {
            TextColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
            FontSize = 16,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(awayLabel, 2);
        awayLabel.SetBinding(Label.TextProperty, "Fixture.AwayLeagueName");
        teams.Add(awayLabel);

        var dateLabel = new Label
        {
            TextColor = CaptionColor,
            FontSize = 13,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetRow(dateLabel, 1);
        dateLabel.SetBinding(Label.TextProperty, "FixtureDateText");

        var headerContent = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 4
        };
        headerContent.Add(teams);
        headerContent.Add(dateLabel);

        var header = new Border
        {
            BackgroundColor = Color.FromArgb("#1E3A5F"),
            StrokeShape = new RoundRectangle { CornerRadius = 10 },
            Stroke = Brush.Transparent,
            Padding = new Thickness(15, 12),
            Margin = new Thickness(0, 0, 0, 12),
            Content = headerContent
        };
        Grid.SetRow(header, 1);

        return header;
    }

    private Grid CreateTabBar()
    {
        // Two equal columns, one per team; CreateTab receives the home or away property paths, so
        // both tabs share one layout.
        var tabBar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            Margin = new Thickness(0, 0, 0, 4)
        };
        Grid.SetRow(tabBar, 2);

        tabBar.Add(CreateTab(0, "HomeMemberCount", "HomeTabTextColor", "SelectHomeTabCommand", "IsHomeTabVisible"));
        tabBar.Add(CreateTab(1, "AwayMemberCount", "AwayTabTextColor", "SelectAwayTabCommand", "IsAwayTabVisible"));

        return tabBar;
    }

    /// <summary>
    /// The button text is whatever the count path yields, and its colour and command come from the
    /// view model, so selecting a tab is handled entirely by the bound command.
    /// </summary>
    private VerticalStackLayout CreateTab(int column, string countPath, string textColorPath, string commandPath, string visiblePath)
    {
        var tab = new VerticalStackLayout { Spacing = 0 };
        Grid.SetColumn(tab, column);

        var tabButton = new Button
        {
            BackgroundColor = Colors.Transparent,
            FontAttributes = FontAttributes.Bold,
            FontSize = 15,
            HeightRequest = 44
        };
        tabButton.SetBinding(Button.TextProperty, countPath);
        tabButton.SetBinding(Button.TextColorProperty, textColorPath);
        tabButton.SetBinding(Button.CommandProperty, commandPath);
        tab.Add(tabButton);

        var indicator = new BoxView { HeightRequest = 3 };
        // The Primary colour is looked up once while the page is built, so a resource changed
        // later is not reflected here.
        indicator.SetValue(VisualElement.BackgroundColorProperty, FindResource("Primary"));
        // The underline shows under the tab whose content is visible, marking the selected team.
        indicator.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
        tab.Add(indicator);

        return tab;
    }

    /// <summary>
    /// Both team panels sit in row 0 and both lists in row 1 of the same cells; only the two
    /// visibility paths keep them apart, so if both were true they would be drawn over each other.
    /// </summary>
    private Grid CreateMembersArea()
    {
        var membersArea = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };
        Grid.SetRow(membersArea, 3);

        membersArea.Add(CreateTeamPanel("IsHomeTabVisible", "HomeAffiliateLeagueName", "HomeManagerFullname", "HomeCoachFullname"));
        membersArea.Add(CreateTeamPanel("IsAwayTabVisible", "AwayAffiliateLeagueName", "AwayManagerFullname", "AwayCoachFullname"));
        membersArea.Add(CreateMemberList("HomeMembers", "IsHomeTabVisible", "No home team members found.", CreateHomeMemberItem));
        membersArea.Add(CreateMemberList("AwayMembers", "IsAwayTabVisible", "No away team members found.", CreateAwayMemberItem));

        return membersArea;
    }

    /// <summary>
    /// Three equal columns show team, manager and coach; manager and coach fall back to "-" when
    /// their binding cannot produce a value, while the team name has no fallback.
    /// </summary>
    private static Border CreateTeamPanel(string visiblePath, string leaguePath, string managerPath, string coachPath)
    {
        var details = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star))
        };
        details.Add(CreateDetailColumn(0, "Team", new Binding(leaguePath), true));
        details.Add(CreateDetailColumn(1, "Manager", new Binding(managerPath) { FallbackValue = "-" }, false));
        details.Add(CreateDetailColumn(2, "Coach", new Binding(coachPath) { FallbackValue = "-" }, false));

        var panel = new Border
        {
            BackgroundColor = TeamPanelColor,
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            Stroke = Brush.Transparent,
            Padding = new Thickness(12, 10),
            Margin = new Thickness(0, 0, 0, 8),
            Content = details
        };
        Grid.SetRow(panel, 0);
        panel.SetBinding(VisualElement.IsVisibleProperty, visiblePath);

        return panel;
    }

    /// <summary>
    /// Builds a small caption above a bound value; bold is set only for the team column.
    /// </summary>
    private static StackLayout CreateDetailColumn(int column, string caption, BindingBase valueBinding, bool bold)
    {
        var detail = new StackLayout { Spacing = 2 };
        Grid.SetColumn(detail, column);

        detail.Add(new Label { Text = caption, FontSize = 11, TextColor = CaptionColor });

        var valueLabel = new Label { FontSize = 13, TextColor = Colors.White };
        if (bold)
        {
            valueLabel.FontAttributes = FontAttributes.Bold;
        }
        valueLabel.SetBinding(Label.TextProperty, valueBinding);
        detail.Add(valueLabel);

        return detail;
    }

    /// <summary>
    /// The DataTemplate calls loadItemTemplate once for each row it builds, and the centred empty
    /// label shows while the bound source has no items.
    /// </summary>
    private CollectionView CreateMemberList(string itemsPath, string visiblePath, string emptyText, Func<object> loadItemTemplate)
    {
        var emptyLabel = new Label
        {
            Text = emptyText,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 30, 0, 0)
        };
        // Gray400 is resolved once, like Primary, and is null if neither the page nor the
        // application defines it.
        emptyLabel.SetValue(Label.TextColorProperty, FindResource("Gray400"));

        var memberList = new CollectionView
        {
            EmptyView = emptyLabel,
            ItemTemplate = new DataTemplate(loadItemTemplate)
        };
        Grid.SetRow(memberList, 1);
        memberList.SetBinding(ItemsView.ItemsSourceProperty, itemsPath);
        memberList.SetBinding(VisualElement.IsVisibleProperty, visiblePath);

        return memberList;
    }

    /// <summary>
    /// The home and away factories differ only in the delete command path they pass, so a row
    /// always removes from the list it belongs to.
    /// </summary>
    private object CreateHomeMemberItem() => CreateMemberItem(ThisPage, "DeleteHomeMemberCommand");

    private object CreateAwayMemberItem() => CreateMemberItem(ThisPage, "DeleteAwayMemberCommand");

    /// <summary>
    /// One member row: shirt number, name and captain badge, and a Remove button that runs the
    /// page model's delete command (named by deleteCommandPath) with the row's member.
    /// </summary>
    internal static Grid CreateMemberItem(Page page, string deleteCommandPath)
    {
        var number = new Label { WidthRequest = 40, VerticalOptions = LayoutOptions.Center };
        // The number label is bound to PlayerNumberText and hidden by HasPlayerNumber, so members
        // without a number show no number text.
        number.SetBinding(Label.TextProperty, "PlayerNumberText");
        number.SetBinding(VisualElement.IsVisibleProperty, "HasPlayerNumber");
        var name = new Label { VerticalOptions = LayoutOptions.Center };
        name.SetBinding(Label.TextProperty, "DisplayName");
        var badge = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        badge.SetBinding(Label.TextProperty, "RoleBadge");
        badge.SetBinding(VisualElement.IsVisibleProperty, "HasRoleBadge");
        var remove = new Button { Text = "Remove" };
        // The source is the page, not the row, so the path runs through the page's BindingContext;
        // a home row binds to "BindingContext.DeleteHomeMemberCommand" on the view model, and "."
        // passes the row's own member as the command parameter.
        remove.SetBinding(Button.CommandProperty, new Binding($"BindingContext.{deleteCommandPath}", source: page));
        remove.SetBinding(Button.CommandParameterProperty, ".");

        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 8,
            Padding = new Thickness(0, 4)
        };
        // Each view is placed in row 0 at the given column: number, name, badge, then Remove at
        // the far right.
        row.Add(number, 0);
        row.Add(name, 1);
        row.Add(badge, 2);
        row.Add(remove, 3);
        return row;
    }

    private Grid CreateActionArea()
    {
        // The whole area, both rows of buttons, is hidden unless CanAddMember is true.
        var actionArea = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 8,
            Margin = new Thickness(0, 8, 0, 0)
        };
        Grid.SetRow(actionArea, 4);
        actionArea.SetBinding(VisualElement.IsVisibleProperty, "CanAddMember");

        var chooseRow = new Grid();
        Grid.SetRow(chooseRow, 0);

        var chooseMemberButton = new Button
        {
            Text = "Choose Member",
            TextColor = Colors.White,
            CornerRadius = 8,
            HeightRequest = 44
        };
        chooseMemberButton.SetBinding(Button.CommandProperty, "ChooseMemberCommand");
        // Choose Member and Use Default are also disabled while IsNotBusy is false, which keeps
        // them from starting a second action during one already in progress.
        chooseMemberButton.SetBinding(VisualElement.IsEnabledProperty, "IsNotBusy");
        chooseMemberButton.SetValue(VisualElement.BackgroundColorProperty, FindResource("Primary"));
        chooseRow.Add(chooseMemberButton);
        actionArea.Add(chooseRow);

        var provisionRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 8
        };
        Grid.SetRow(provisionRow, 1);

        var useDefaultButton = new Button
        {
            Text = "Use Default",
            BackgroundColor = Color.FromArgb("#64748B"),
            TextColor = Colors.White,
            CornerRadius = 8,
            HeightRequest = 44
        };
        Grid.SetColumn(useDefaultButton, 0);
        useDefaultButton.SetBinding(Button.CommandProperty, "UseDefaultCommand");
        useDefaultButton.SetBinding(VisualElement.IsEnabledProperty, "IsNotBusy");
        provisionRow.Add(useDefaultButton);

        var provisionPlayerButton = new Button
        {
            Text = "Provision Player",
            BackgroundColor = Color.FromArgb("#059669"),
            TextColor = Colors.White,
            CornerRadius = 8,
            HeightRequest = 44
        };
        Grid.SetColumn(provisionPlayerButton, 1);
        // Unlike the other two buttons, Provision Player has no IsEnabled binding, so its enabled
        // state follows only its bound command.
        provisionPlayerButton.SetBinding(Button.CommandProperty, "ProvisionPlayerCommand");
        provisionRow.Add(provisionPlayerButton);

        actionArea.Add(provisionRow);

        return actionArea;
    }

    /// <summary>
    /// Searches the page's own Resources first, then the current application's, and returns null
    /// when neither has the key or no application is running.
    /// </summary>
    private object? FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        if (Application.Current is not null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }
}
