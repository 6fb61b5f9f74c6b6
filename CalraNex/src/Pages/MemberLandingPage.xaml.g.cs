using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex.Pages {

    /// <summary>
    /// MemberLandingPage
    /// </summary>
    public partial class MemberLandingPage : ContentPage {

        private void InitializeComponent() {
            Title = "My Profile";

            var rootGrid = new Grid();
            rootGrid.RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star));

            // Busy indicator
            var busyIndicator = new ActivityIndicator {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRowSpan(busyIndicator, 2);
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
            busyIndicator.SetValue(ActivityIndicator.ColorProperty, LookupStaticResource("Primary"));
            rootGrid.Children.Add(busyIndicator);

            var contentScroll = new ScrollView();
            Grid.SetRow(contentScroll, 0);
            Grid.SetRowSpan(contentScroll, 2);
            contentScroll.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsBusy", converter: LookupStaticResource("InvertedBoolConverter") as IValueConverter));

            var contentStack = new VerticalStackLayout {
                Padding = new Thickness(20),
                Spacing = 16
            };

            // Header card
            var headerFrame = new Frame {
                CornerRadius = 10f,
                Padding = new Thickness(20),
                HasShadow = false,
                BorderColor = Colors.Transparent
            };
            headerFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#2563EB"), Color.FromArgb("#1E3A5F"));

            var headerStack = new VerticalStackLayout {
                Spacing = 6,
                HorizontalOptions = LayoutOptions.Center
            };

            var avatarFrame = new Frame {
                CornerRadius = 40f,
                WidthRequest = 72,
                HeightRequest = 72,
                Padding = new Thickness(0),
                HasShadow = false,
                BorderColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.Center
            };
            avatarFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, Color.FromArgb("#334155"));

            var initialsLabel = new Label {
                FontSize = 28,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            initialsLabel.SetBinding(Label.TextProperty, new Binding("Initials"));
            initialsLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#2563EB"), Colors.White);
            avatarFrame.Content = initialsLabel;
            headerStack.Children.Add(avatarFrame);

            var fullNameLabel = new Label {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Center
            };
            fullNameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
            headerStack.Children.Add(fullNameLabel);

            var memberCodeLabel = new Label {
                FontSize = 13,
                TextColor = Color.FromArgb("#BFDBFE"),
                HorizontalOptions = LayoutOptions.Center
            };
            memberCodeLabel.SetBinding(Label.TextProperty, new Binding("MemberCode"));
            headerStack.Children.Add(memberCodeLabel);

            headerFrame.Content = headerStack;
            contentStack.Children.Add(headerFrame);

            // Member details card
            var detailsFrame = CreateCardFrame();
            var detailsStack = new VerticalStackLayout { Spacing = 12 };
            detailsStack.Children.Add(CreateSectionTitle("Member Details"));

            var detailsGrid = CreateFormGrid();
            AddCaption(detailsGrid, "Email:", 0);
            AddValue(detailsGrid, "Email", 0);
            AddCaption(detailsGrid, "Affiliate:", 1);
            AddValue(detailsGrid, "AffiliateName", 1);
            detailsStack.Children.Add(detailsGrid);

            detailsFrame.Content = detailsStack;
            contentStack.Children.Add(detailsFrame);

            // Personal information card
            var personalFrame = CreateCardFrame();
            var personalStack = new VerticalStackLayout { Spacing = 12 };
            personalStack.Children.Add(CreateSectionTitle("Personal Information"));

            var personalGrid = CreateFormGrid();
            AddCaption(personalGrid, "ID Number:", 0);
            var idNumberEntry = CreateEntry("IdNumber", "13-digit ID number", Keyboard.Numeric, 13);
            Grid.SetRow(idNumberEntry, 0);
            Grid.SetColumn(idNumberEntry, 1);
            personalGrid.Children.Add(idNumberEntry);
            AddCaption(personalGrid, "Contact No:", 1);
            var cellphoneEntry = CreateEntry("CellphoneNumber", "10-digit cellphone number", Keyboard.Telephone, 10);
            Grid.SetRow(cellphoneEntry, 1);
            Grid.SetColumn(cellphoneEntry, 1);
            personalGrid.Children.Add(cellphoneEntry);
            personalStack.Children.Add(personalGrid);

            var saveButton = new Button {
                Text = "Save",
                TextColor = Colors.White,
                CornerRadius = 8,
                Padding = new Thickness(16, 10),
                HorizontalOptions = LayoutOptions.End
            };
            saveButton.SetBinding(Button.CommandProperty, new Binding("SaveCommand"));
            saveButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#2563EB"), Color.FromArgb("#3B82F6"));
            personalStack.Children.Add(saveButton);

            personalFrame.Content = personalStack;
            contentStack.Children.Add(personalFrame);

            // League statistics card
            var statsFrame = CreateCardFrame();
            var statsStack = new VerticalStackLayout { Spacing = 14 };
            statsStack.Children.Add(CreateSectionTitle("League Statistics"));

            var statsHeaderGrid = CreateStatsGrid();
            var leagueHeaderLabel = new Label {
                Text = "League",
                FontSize = 10,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(leagueHeaderLabel, 0);
            leagueHeaderLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#64748B"), Color.FromArgb("#94A3B8"));
            statsHeaderGrid.Children.Add(leagueHeaderLabel);
            statsHeaderGrid.Children.Add(CreateIconHeader("🏑", "Matches Played", 1));
            statsHeaderGrid.Children.Add(CreateIconHeader("⚽", "Goals Scored", 2));
            statsHeaderGrid.Children.Add(CreateIconHeader("🎯", "Penalties", 3));
            statsStack.Children.Add(statsHeaderGrid);

            statsStack.Children.Add(CreateDivider());

            var statsCollection = new CollectionView {
                SelectionMode = SelectionMode.None
            };
            statsCollection.SetBinding(ItemsView.ItemsSourceProperty, new Binding("LeagueStats"));

            var emptyStatsLabel = new Label {
                Text = "No league stats recorded yet.",
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 8)
            };
            emptyStatsLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#94A3B8"), Color.FromArgb("#64748B"));
            statsCollection.EmptyView = emptyStatsLabel;

            statsCollection.ItemTemplate = new DataTemplate(() => {
                var rowGrid = CreateStatsGrid();

                var leagueNameLabel = new Label { FontSize = 13 };
                Grid.SetColumn(leagueNameLabel, 0);
                leagueNameLabel.SetBinding(Label.TextProperty, new Binding("LeagueName"));
                leagueNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
                rowGrid.Children.Add(leagueNameLabel);

                rowGrid.Children.Add(CreateStatValue("MatchesPlayed", 1, Color.FromArgb("#2563EB"), Color.FromArgb("#60A5FA")));
                rowGrid.Children.Add(CreateStatValue("GoalsScored", 2, Color.FromArgb("#16A34A"), Color.FromArgb("#4ADE80")));
                rowGrid.Children.Add(CreateStatValue("PenaltiesAwarded", 3, Color.FromArgb("#CA8A04"), Color.FromArgb("#FDE047")));
                return rowGrid;
            });
            statsStack.Children.Add(statsCollection);

            statsStack.Children.Add(CreateDivider());

            var totalsGrid = CreateStatsGrid();
            var totalCaptionLabel = new Label {
                Text = "Total",
                FontSize = 12,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(totalCaptionLabel, 0);
            totalCaptionLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
            totalsGrid.Children.Add(totalCaptionLabel);
            totalsGrid.Children.Add(CreateStatValue("MatchesPlayed", 1, Color.FromArgb("#2563EB"), Color.FromArgb("#60A5FA")));
            totalsGrid.Children.Add(CreateStatValue("GoalsScored", 2, Color.FromArgb("#16A34A"), Color.FromArgb("#4ADE80")));
            totalsGrid.Children.Add(CreateStatValue("PenaltiesAwarded", 3, Color.FromArgb("#CA8A04"), Color.FromArgb("#FDE047")));
            statsStack.Children.Add(totalsGrid);

            statsFrame.Content = statsStack;
            contentStack.Children.Add(statsFrame);

            contentScroll.Content = contentStack;
            rootGrid.Children.Add(contentScroll);
            Content = rootGrid;
        }

        private object LookupStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private static Frame CreateCardFrame() {
            var frame = new Frame {
                CornerRadius = 10f,
                Padding = new Thickness(16),
                HasShadow = false
            };
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, Color.FromArgb("#1E293B"));
            frame.SetAppThemeColor(Microsoft.Maui.Controls.Frame.BorderColorProperty, Color.FromArgb("#CBD5E1"), Color.FromArgb("#334155"));
            return frame;
        }

        private static Label CreateSectionTitle(string text) {
            var label = new Label {
                Text = text,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
            return label;
        }

        private static Grid CreateFormGrid() {
            return new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(new GridLength(120)),
                    new ColumnDefinition(GridLength.Star)),
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)),
                ColumnSpacing = 10,
                RowSpacing = 10
            };
        }

        private static void AddCaption(Grid grid, string text, int row) {
            var label = new Label {
                Text = text,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#64748B"), Color.FromArgb("#94A3B8"));
            grid.Children.Add(label);
        }

        private static void AddValue(Grid grid, string path, int row) {
            var label = new Label {
                FontSize = 13,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 1);
            label.SetBinding(Label.TextProperty, new Binding(path));
            label.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
            grid.Children.Add(label);
        }

        private static Entry CreateEntry(string path, string placeholder, Keyboard keyboard, int maxLength) {
            var entry = new Entry {
                Placeholder = placeholder,
                Keyboard = keyboard,
                MaxLength = maxLength,
                FontSize = 13
            };
            entry.SetBinding(Entry.TextProperty, new Binding(path, BindingMode.TwoWay));
            entry.SetAppThemeColor(Entry.TextColorProperty, Color.FromArgb("#1E293B"), Colors.White);
            entry.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb("#F8FAFC"), Color.FromArgb("#1A2D40"));
            return entry;
        }

        private static Grid CreateStatsGrid() {
            return new Grid {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(56)),
                    new ColumnDefinition(new GridLength(56)),
                    new ColumnDefinition(new GridLength(56))),
                ColumnSpacing = 4
            };
        }

        private static Label CreateIconHeader(string icon, string toolTip, int column) {
            var label = new Label {
                Text = icon,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(label, column);
            ToolTipProperties.SetText(label, toolTip);
            return label;
        }

        private static BoxView CreateDivider() {
            var divider = new BoxView { HeightRequest = 1 };
            divider.SetAppThemeColor(BoxView.ColorProperty, Color.FromArgb("#E2E8F0"), Color.FromArgb("#334155"));
            return divider;
        }

        private static Label CreateStatValue(string path, int column, Color light, Color dark) {
            var label = new Label {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(label, column);
            label.SetBinding(Label.TextProperty, new Binding(path));
            label.SetAppThemeColor(Label.TextColorProperty, light, dark);
            return label;
        }
    }
}
