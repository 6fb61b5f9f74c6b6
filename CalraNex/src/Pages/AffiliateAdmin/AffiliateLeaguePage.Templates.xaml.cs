using CalraNex.PageModels;
using Syncfusion.Maui.Expander;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateLeaguePage : ContentPage
{
#if LEFT_OUT_REPEAT // a repeat of the constructor in AffiliateLeaguePage.xaml.cs; both would make DI's choice ambiguous
    /// <summary>
    /// The page model is injected rather than created here, so whatever registers this page must
    /// also be able to supply a FederationAdminProvisionMemberPageModel.
    /// </summary>
    public AffiliateLeaguePage(FederationAdminProvisionMemberPageModel model)
    {
        InitializeComponent();
        // Set after InitializeComponent so the bindings declared in XAML resolve against the
        // injected model rather than an empty context.
        BindingContext = model;
    }
#endif

    /// <summary>
    /// Looks in the page's own resources first, then the application's, so a page-level entry with
    /// the same key wins. Returns null when neither has the key.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        // Application.Current can be null outside a running app, for example in tests, so it is
        // checked before its resources are read.
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }

    /// <summary>
    /// One league member: an editable shirt number (saved on Completed), the name, and a Remove
    /// button that passes the member to the page model's RemoveMemberCommand.
    /// </summary>
    private DataTemplate CreateMemberTemplate()
    {
        return new DataTemplate(() =>
        {
            var number = new Entry { WidthRequest = 60, Keyboard = Keyboard.Numeric, Placeholder = "#" };
            number.SetBinding(Entry.TextProperty, new Binding("PlayerNumber"));
            number.Completed += OnPlayerNumberCompleted;
            var name = new Label { VerticalOptions = LayoutOptions.Center };
            name.SetBinding(Label.TextProperty, new Binding("FullName"));
            var remove = new Button { Text = "Remove" };
            remove.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.RemoveMemberCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
            remove.SetBinding(Button.CommandParameterProperty, new Binding("."));

            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            row.Add(number, 0);
            row.Add(name, 1);
            row.Add(remove, 2);
            return row;
        });
    }

    private DataTemplate CreateLeagueTemplate()
    {
        // The factory runs once for every item the template materialises, so each league card gets
        // its own expander, header and controls instead of sharing one set.
        return new DataTemplate(() =>
        {
            var expander = new SfExpander();
            // If "IndexToColorConverter" is not found, the cast of null yields a binding with no
            // converter and the raw Index value is bound to a Color property.
            expander.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Index", converter: (IValueConverter)FindResource("IndexToColorConverter")));

            // Header
            var header = new Grid
            {
                Padding = new Thickness(10)
            };
            // The header repeats the expander's Index colour binding, because the header is its
            // own element and would not otherwise show the same row colour.
            header.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("Index", converter: (IValueConverter)FindResource("IndexToColorConverter")));
            // The title takes the remaining width (Star), while status and edit button size to
            // their content (Auto), so long league names shrink the title column rather than
            // pushing the button off the card.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleStack = new StackLayout();
            Grid.SetColumn(titleStack, 0);

            var leagueNameLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.White
            };
            leagueNameLabel.SetBinding(Label.TextProperty, new Binding("LeagueName"));
            titleStack.Children.Add(leagueNameLabel);

            var genderLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.FromArgb("#B0B0B0")
            };
            genderLabel.SetBinding(Label.TextProperty, new Binding("GenderName"));
            titleStack.Children.Add(genderLabel);

            var memberCountLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.FromArgb("#93C5FD"),
                FontAttributes = FontAttributes.Italic
            };
            memberCountLabel.SetBinding(Label.TextProperty, new Binding("MemberCountText"));
            titleStack.Children.Add(memberCountLabel);

            header.Children.Add(titleStack);

            var statusLabel = new Label
            {
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(statusLabel, 1);
            statusLabel.SetBinding(Label.TextProperty, new Binding("StatusText"));
            statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColor"));
            header.Children.Add(statusLabel);

            var editButton = new Button
            {
                Text = "✏",
                BackgroundColor = Color.FromArgb("#3B82F6"),
                TextColor = Colors.White,
                FontSize = 12,
                WidthRequest = 32,
                HeightRequest = 32,
                CornerRadius = 4,
                Padding = new Thickness(0),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(editButton, 2);
            // Inside a template the binding context is the league item, so the command is reached
            // through the enclosing ContentPage's BindingContext. If no ContentPage ancestor is
            // found, the button has no command.
            editButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.EditLeagueCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
            // The edit command receives only the league's id, whereas the add-member button passes
            // the whole item.
            editButton.SetBinding(Button.CommandParameterProperty, new Binding("LeagueId"));
            header.Children.Add(editButton);

            expander.Header = header;

            // Content
            var content = new StackLayout
            {
                Padding = new Thickness(15)
            };
            // SetAppThemeColor takes the light colour first and the dark colour second, so the
            // content follows the system theme instead of the per-row Index colour used by the
            // header.
            content.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromArgb("#DBEAFE"), Color.FromArgb("#1E3A5F"));

            var separator = new BoxView
            {
                HeightRequest = 1,
                Margin = new Thickness(0, 15, 0, 10)
            };
            separator.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromArgb("#93C5FD"), Color.FromArgb("#2D4F7C"));
            content.Children.Add(separator);

            var staffGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 10),
                ColumnSpacing = 10,
                Padding = new Thickness(10, 8)
            };
            staffGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromArgb("#BFDBFE"), Color.FromArgb("#162D4A"));
            staffGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            staffGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var managerStack = new StackLayout();
            Grid.SetColumn(managerStack, 0);
            var managerCaption = new Label
            {
                Text = "Manager",
                FontSize = 12
            };
            managerCaption.SetAppThemeColor(Label.TextColorProperty,
                Color.FromArgb("#64748B"), Color.FromArgb("#B0B0B0"));
            managerStack.Children.Add(managerCaption);
            var managerName = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };
            managerName.SetBinding(Label.TextProperty, new Binding("ManagerName"));
            managerName.SetAppThemeColor(Label.TextColorProperty,
                Color.FromArgb("#1E293B"), Colors.White);
            managerStack.Children.Add(managerName);
            staffGrid.Children.Add(managerStack);

            var coachStack = new StackLayout();
            Grid.SetColumn(coachStack, 1);
            var coachCaption = new Label
            {
                Text = "Coach",
                FontSize = 12
            };
            coachCaption.SetAppThemeColor(Label.TextColorProperty,
                Color.FromArgb("#64748B"), Color.FromArgb("#B0B0B0"));
            coachStack.Children.Add(coachCaption);
            var coachName = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };
            coachName.SetBinding(Label.TextProperty, new Binding("CoachName"));
            coachName.SetAppThemeColor(Label.TextColorProperty,
                Color.FromArgb("#1E293B"), Colors.White);
            coachStack.Children.Add(coachName);
            staffGrid.Children.Add(coachStack);

            content.Children.Add(staffGrid);

            var membersGrid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 10),
                ColumnSpacing = 10,
                Padding = new Thickness(10, 8)
            };
            membersGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                Color.FromArgb("#BFDBFE"), Color.FromArgb("#162D4A"));
            membersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            membersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var membersCountLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(membersCountLabel, 0);
            // MemberCountText is bound in both the header and the content, so the count shows
            // while the card is collapsed as well as when it is expanded.
            membersCountLabel.SetBinding(Label.TextProperty, new Binding("MemberCountText"));
            membersCountLabel.SetAppThemeColor(Label.TextColorProperty,
                Color.FromArgb("#1E293B"), Colors.White);
            membersGrid.Children.Add(membersCountLabel);

            var addMemberButton = new Button
            {
                Text = "+",
                BackgroundColor = Color.FromArgb("#4CAF50"),
                TextColor = Colors.White,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = 36,
                HeightRequest = 36,
                CornerRadius = 18,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(addMemberButton, 1);
            addMemberButton.SetBinding(Button.CommandProperty,
                new Binding("BindingContext.AddMemberCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage))));
            // "." passes the whole league item as the parameter, so AddMemberCommand gets more
            // than the id and can reach the league's Members.
            addMemberButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            membersGrid.Children.Add(addMemberButton);

            content.Children.Add(membersGrid);

            var membersList = new VerticalStackLayout();
            // BindableLayout creates a child for every member at once, with no virtualisation, so
            // very large member lists make the expanded card costly to build.
            membersList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Members"));
            // A new member template is built for each league card, because this runs inside the
            // outer template factory.
            BindableLayout.SetItemTemplate(membersList, CreateMemberTemplate());
            content.Children.Add(membersList);

            expander.Content = content;

            return expander;
        });
    }
}
