/*
 * Builds the fixture detail page in code, binding its controls to properties and commands on the
 * binding context.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace CalraNex.Pages.TechTable {
    public partial class TechTableFixtureDetailPage : ContentPage {
        /// <summary>
        /// Home and away cards share one grid cell, so their tab visibility bindings decide which
        /// card shows.
        /// </summary>
        private void InitializeComponent() {
            INameScope scope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, scope);
            scope.RegisterName("ThisPage", this);
            if (StyleId == null) {
                StyleId = "ThisPage";
            }
            ThisPage = this;
            Title = "Fixture Detail";

            var captionColor = Color.FromArgb("#93C5FD");

            // Busy indicator and status message
            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            var statusLabel = new Label { TextColor = Colors.OrangeRed, HorizontalOptions = LayoutOptions.Center };
            statusLabel.SetBinding(Label.TextProperty, "StatusMessage");
            statusLabel.SetBinding(VisualElement.IsVisibleProperty, "HasStatusMessage");
            var statusStack = new StackLayout {
                Spacing = 5,
                Margin = new Thickness(0, 0, 0, 8),
                Children = { busyIndicator, statusLabel }
            };

            // Fixture header
            var homeLeagueLabel = new Label {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Start
            };
            homeLeagueLabel.SetBinding(Label.TextProperty, "Fixture.HomeLeagueName");
            var versusLabel = new Label {
                Text = "vs",
                TextColor = Color.FromArgb("#B0B0B0"),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var awayLeagueLabel = new Label {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.End
            };
            awayLeagueLabel.SetBinding(Label.TextProperty, "Fixture.AwayLeagueName");
            var teamsGrid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                }
            };
            teamsGrid.Add(homeLeagueLabel, 0);
            teamsGrid.Add(versusLabel, 1);
            teamsGrid.Add(awayLeagueLabel, 2);

            var dateLabel = new Label { TextColor = captionColor, FontSize = 13, HorizontalOptions = LayoutOptions.Center };
            dateLabel.SetBinding(Label.TextProperty, "FixtureDateText");

            var headerGrid = new Grid {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
                RowSpacing = 4
            };
            headerGrid.Add(teamsGrid, 0, 0);
            headerGrid.Add(dateLabel, 0, 1);

            var headerBorder = new Border {
                BackgroundColor = Color.FromArgb("#1E3A5F"),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
                Stroke = Brush.Transparent,
                Padding = new Thickness(15, 12),
                Margin = new Thickness(0, 0, 0, 12),
                Content = headerGrid
            };

            // Home / away tabs
            var homeTabButton = new Button {
                BackgroundColor = Colors.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                HeightRequest = 44
            };
            homeTabButton.SetBinding(Button.TextProperty, "HomeTabLabel");
            homeTabButton.SetBinding(Button.TextColorProperty, "HomeTabTextColor");
            homeTabButton.SetBinding(Button.CommandProperty, "SelectHomeTabCommand");
            var homeTabIndicator = new BoxView { HeightRequest = 3 };
            homeTabIndicator.SetValue(VisualElement.BackgroundColorProperty, Application.Current!.Resources["Primary"]);
            homeTabIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsHomeTabVisible");
            var homeTabStack = new VerticalStackLayout { Spacing = 0, Children = { homeTabButton, homeTabIndicator } };

            var awayTabButton = new Button {
                BackgroundColor = Colors.Transparent,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                HeightRequest = 44
            };
            awayTabButton.SetBinding(Button.TextProperty, "AwayTabLabel");
            awayTabButton.SetBinding(Button.TextColorProperty, "AwayTabTextColor");
            awayTabButton.SetBinding(Button.CommandProperty, "SelectAwayTabCommand");
            var awayTabIndicator = new BoxView { HeightRequest = 3 };
            awayTabIndicator.SetValue(VisualElement.BackgroundColorProperty, Application.Current!.Resources["Primary"]);
            awayTabIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsAwayTabVisible");
            var awayTabStack = new VerticalStackLayout { Spacing = 0, Children = { awayTabButton, awayTabIndicator } };

            var tabsGrid = new Grid {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
                Margin = new Thickness(0, 0, 0, 4)
            };
            tabsGrid.Add(homeTabStack, 0);
            tabsGrid.Add(awayTabStack, 1);

            // Home team card
            var homeTeamName = new Label { FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = Colors.White };
            homeTeamName.SetBinding(Label.TextProperty, "HomeAffiliateLeagueName");
            var homeMemberCount = new Label { FontSize = 11, TextColor = captionColor };
            homeMemberCount.SetBinding(Label.TextProperty, "HomeMemberCount");
            var homeTeamStack = new StackLayout {
                Spacing = 2,
                Children = { new Label { Text = "Team", FontSize = 11, TextColor = captionColor }, homeTeamName, homeMemberCount }
            };

            var homeManagerName = new Label { FontSize = 13, TextColor = Colors.White };
            homeManagerName.SetBinding(Label.TextProperty, new Binding("HomeManagerFullname") { FallbackValue = "-" });
            var homeManagerStack = new StackLayout {
                Spacing = 2,
                Children = { new Label { Text = "Manager", FontSize = 11, TextColor = captionColor }, homeManagerName }
            };

            var homeCoachName = new Label { FontSize = 13, TextColor = Colors.White };
            homeCoachName.SetBinding(Label.TextProperty, new Binding("HomeCoachFullname") { FallbackValue = "-" });
            var homeCoachStack = new StackLayout {
                Spacing = 2,
                Children = { new Label { Text = "Coach", FontSize = 11, TextColor = captionColor }, homeCoachName }
            };

            var homeEditButton = new Button {
                Text = "✏",
                FontSize = 13,
                WidthRequest = 36,
                HeightRequest = 36,
                Padding = new Thickness(0),
                CornerRadius = 6,
                BackgroundColor = Color.FromArgb("#334155"),
                TextColor = Colors.White,
                VerticalOptions = LayoutOptions.Center
            };
            homeEditButton.SetBinding(VisualElement.IsVisibleProperty, "IsEditable");
            homeEditButton.SetBinding(Button.CommandProperty, "SetHomeManagerCoachCommand");

            var homeCardGrid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 4
            };
            homeCardGrid.Add(homeTeamStack, 0);
            homeCardGrid.Add(homeManagerStack, 1);
            homeCardGrid.Add(homeCoachStack, 2);
            homeCardGrid.Add(homeEditButton, 3);

            var homeCard = new Border {
                BackgroundColor = Color.FromArgb("#0F2742"),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                Stroke = Brush.Transparent,
                Padding = new Thickness(12, 10),
                Margin = new Thickness(0, 0, 0, 8),
                Content = homeCardGrid
            };
            homeCard.SetBinding(VisualElement.IsVisibleProperty, "IsHomeTabVisible");

            // Away team card
            var awayTeamName = new Label { FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = Colors.White };
            awayTeamName.SetBinding(Label.TextProperty, "AwayAffiliateLeagueName");
            var awayMemberCount = new Label { FontSize = 11, TextColor = captionColor };
            awayMemberCount.SetBinding(Label.TextProperty, "AwayMemberCount");
            var awayTeamStack = new StackLayout {
                Spacing = 2,
                Children = { new Label { Text = "Team", FontSize = 11, TextColor = captionColor }, awayTeamName, awayMemberCount }
            };

            var awayManagerName = new Label { FontSize = 13, TextColor = Colors.White };
            awayManagerName.SetBinding(Label.TextProperty, new Binding("AwayManagerFullname") { FallbackValue = "-" });
            var awayManagerStack = new StackLayout {
                Spacing = 2,
                Children = { new Label { Text = "Manager", FontSize = 11, TextColor = captionColor }, awayManagerName }
            };

            var awayCoachName = new Label { FontSize = 13, TextColor = Colors.White };
            awayCoachName.SetBinding(Label.TextProperty, new Binding("AwayCoachFullname") { FallbackValue = "-" });
            var awayCoachStack = new StackLayout {
                Spacing = 2,
                Children = { new Label { Text = "Coach", FontSize = 11, TextColor = captionColor }, awayCoachName }
            };

            var awayEditButton = new Button {
                Text = "✏",
                FontSize = 13,
                WidthRequest = 36,
                HeightRequest = 36,
                Padding = new Thickness(0),
                CornerRadius = 6,
                BackgroundColor = Color.FromArgb("#334155"),
                TextColor = Colors.White,
                VerticalOptions = LayoutOptions.Center
            };
            awayEditButton.SetBinding(VisualElement.IsVisibleProperty, "IsAwayEditable");
            awayEditButton.SetBinding(Button.CommandProperty, "SetAwayManagerCoachCommand");

            var awayCardGrid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 4
            };
            awayCardGrid.Add(awayTeamStack, 0);
            awayCardGrid.Add(awayManagerStack, 1);
            awayCardGrid.Add(awayCoachStack, 2);
            awayCardGrid.Add(awayEditButton, 3);

            var awayCard = new Border {
                BackgroundColor = Color.FromArgb("#0F2742"),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                Stroke = Brush.Transparent,
                Padding = new Thickness(12, 10),
                Margin = new Thickness(0, 0, 0, 8),
                Content = awayCardGrid
            };
            awayCard.SetBinding(VisualElement.IsVisibleProperty, "IsAwayTabVisible");

            // Members list
            var emptyLabel = new Label {
                Text = "No members found for this team.",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 30, 0, 0)
            };
            emptyLabel.SetValue(Label.TextColorProperty, Application.Current!.Resources["Gray400"]);
            var membersView = new CollectionView {
                EmptyView = emptyLabel,
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            membersView.SetBinding(ItemsView.ItemsSourceProperty, "CurrentMembers");

            var teamGrid = new Grid {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) }
            };
            teamGrid.Add(homeCard, 0, 0);
            teamGrid.Add(awayCard, 0, 0);
            teamGrid.Add(membersView, 0, 1);

            // Member actions
            var chooseMemberButton = new Button {
                Text = "Choose Member",
                TextColor = Colors.White,
                CornerRadius = 8,
                HeightRequest = 44
            };
            chooseMemberButton.SetBinding(Button.CommandProperty, "ChooseMemberCommand");
            chooseMemberButton.SetBinding(VisualElement.IsEnabledProperty, "IsNotBusy");
            chooseMemberButton.SetValue(VisualElement.BackgroundColorProperty, Application.Current!.Resources["Primary"]);
            var chooseMemberGrid = new Grid();
            chooseMemberGrid.Add(chooseMemberButton);

            var useDefaultButton = new Button {
                Text = "Use Default",
                BackgroundColor = Color.FromArgb("#64748B"),
                TextColor = Colors.White,
                CornerRadius = 8,
                HeightRequest = 44
            };
            useDefaultButton.SetBinding(Button.CommandProperty, "UseDefaultCommand");
            useDefaultButton.SetBinding(VisualElement.IsEnabledProperty, "IsNotBusy");

            var provisionPlayerButton = new Button {
                Text = "Provision Player",
                BackgroundColor = Color.FromArgb("#059669"),
                TextColor = Colors.White,
                CornerRadius = 8,
                HeightRequest = 44
            };
            provisionPlayerButton.SetBinding(Button.CommandProperty, "ProvisionPlayerCommand");

            var secondaryActionsGrid = new Grid {
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
                ColumnSpacing = 8
            };
            secondaryActionsGrid.Add(useDefaultButton, 0);
            secondaryActionsGrid.Add(provisionPlayerButton, 1);

            var actionsGrid = new Grid {
                RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
                RowSpacing = 8,
                Margin = new Thickness(0, 8, 0, 0)
            };
            actionsGrid.SetBinding(VisualElement.IsVisibleProperty, "CanAddMember");
            actionsGrid.Add(chooseMemberGrid, 0, 0);
            actionsGrid.Add(secondaryActionsGrid, 0, 1);

            // Page layout
            var rootGrid = new Grid {
                Padding = new Thickness(15),
                RowDefinitions = {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star),
                    new RowDefinition(GridLength.Auto)
                }
            };
            rootGrid.Add(statusStack, 0, 0);
            rootGrid.Add(headerBorder, 0, 1);
            rootGrid.Add(tabsGrid, 0, 2);
            rootGrid.Add(teamGrid, 0, 3);
            rootGrid.Add(actionsGrid, 0, 4);

            Content = rootGrid;
        }
    }
}
