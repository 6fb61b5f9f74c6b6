using Syncfusion.Maui.Expander;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAdminMemberDetailPage : ContentPage
{
#if LEFT_OUT_REPEAT // a repeat of the constructor in FederationAdminMemberDetailPage.xaml.cs, whose model these bindings name; both would make DI's choice ambiguous
    public FederationAdminMemberDetailPage(FederationAdminProvisionMemberPageModel viewModel)
    {
        InitializeComponent();
        // All bindings on this page are string paths resolved against this model; a renamed
        // property shows as an empty field or a dead button, with no error at build time.
        BindingContext = viewModel;
    }
#endif

    /// <summary>
    /// Builds the whole layout in code; it must run before BindingContext is set so every binding
    /// created here picks up the model.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Member Details";

        var root = new Grid
        {
            Padding = new Thickness(20),
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };

        root.Add(CreateMemberHeader(), 0, 0);

        var sections = new VerticalStackLayout { Spacing = 6 };

        var personalSection = CreateSection("Personal Information", "#2563EB", "#1E1E1E", CreatePersonalInfoBody());
        personalSection.IsExpanded = true;
        sections.Add(personalSection);

        sections.Add(CreateSection("Affiliate League History", "#3B82F6", "#2D2D2D",
            CreateHistoryBody("LeagueHistory", "No league history available", new DataTemplate(CreateLeagueHistoryItem))));

        sections.Add(CreateSection("Achievements History", "#2563EB", "#1E1E1E",
            CreateHistoryBody("Achievements", "No achievements recorded", new DataTemplate(CreateAchievementItem))));

        sections.Add(CreateSection("Penalties History", "#3B82F6", "#2D2D2D",
            CreateHistoryBody("Penalties", "No penalties recorded", new DataTemplate(CreatePenaltyItem))));

        sections.Add(CreateSection("Disciplinary History", "#2563EB", "#1E1E1E",
            CreateHistoryBody("Sanctions", "No disciplinary records found", new DataTemplate(CreateSanctionItem))));

        root.Add(new ScrollView { Content = sections }, 0, 1);

        var backButton = new Button
        {
            Text = "Back to Members",
            BackgroundColor = Color.FromArgb("#007ACC"),
            TextColor = Colors.White,
            Margin = new Thickness(0, 16, 0, 0)
        };
        backButton.SetBinding(Button.CommandProperty, "BackCommand");
        root.Add(backButton, 0, 2);

        Content = root;
    }

    private static void SetThemeColor(BindableObject target, BindableProperty property, string light, string dark)
    {
        target.SetAppThemeColor(property, Color.FromArgb(light), Color.FromArgb(dark));
    }

    private static View CreateMemberHeader()
    {
        var header = new Grid
        {
            Padding = new Thickness(12, 10),
            Margin = new Thickness(0, 0, 0, 6),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var fullName = new Label
        {
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };
        fullName.SetBinding(Label.TextProperty, "FullName");
        SetThemeColor(fullName, Label.TextColorProperty, "#1E293B", "#FFFFFF");
        header.Add(fullName, 0, 0);

        var memberNumber = new Label
        {
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 0, 0, 0)
        };
        memberNumber.SetBinding(Label.TextProperty, "MemberNumber");
        SetThemeColor(memberNumber, Label.TextColorProperty, "#64748B", "#B0B0B0");
        header.Add(memberNumber, 1, 0);

        return header;
    }

    private static SfExpander CreateSection(string title, string headerLight, string headerDark, View body)
    {
        var header = new Grid
        {
            Padding = new Thickness(12, 10),
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        // Light and dark colours are registered per theme, so the header follows a system theme
        // switch while the page is open without being rebuilt.
        SetThemeColor(header, VisualElement.BackgroundColorProperty, headerLight, headerDark);

        header.Add(new Label
        {
            Text = title,
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center
        }, 0, 0);

        header.Add(new Label
        {
            Text = "▾",
            FontSize = 20,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(8, 0, 0, 0)
        }, 1, 0);

        // HeaderIconPosition None hides the built-in icon, so the "▾" label in the header's second
        // column is the only expand cue and it does not rotate when the section opens.
        var expander = new SfExpander
        {
            HeaderIconPosition = ExpanderIconPosition.None,
            Header = header,
            Content = body
        };
        // The expander gets the header colours too, so any gap around the header or body shows the
        // same band colour rather than the page background.
        SetThemeColor(expander, VisualElement.BackgroundColorProperty, headerLight, headerDark);

        return expander;
    }

    private static StackLayout CreateSectionBody()
    {
        var body = new StackLayout { Padding = new Thickness(15) };
        SetThemeColor(body, VisualElement.BackgroundColorProperty, "#DBEAFE", "#1E3A5F");
        return body;
    }

    private static Label CreateFieldCaption(string text, bool spaced)
    {
        var caption = new Label
        {
            Text = text,
            FontAttributes = FontAttributes.Bold,
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        // Only the first caption passes false; later rows get a top margin of 10 to match the
        // margin built into each entry.
        if (spaced)
        {
            caption.Margin = new Thickness(0, 10, 0, 0);
        }
        SetThemeColor(caption, Label.TextColorProperty, "#64748B", "#B0B0B0");
        return caption;
    }

    private static Entry CreateFieldEntry(string path)
    {
        var entry = new Entry
        {
            VerticalOptions = LayoutOptions.Center,
            FontSize = 12,
            Margin = new Thickness(0, 10, 0, 0)
        };
        // TwoWay writes each keystroke back to the model at once; nothing is held back until Save,
        // so leaving without saving still leaves the edited values on the model.
        entry.SetBinding(Entry.TextProperty, path, BindingMode.TwoWay);
        SetThemeColor(entry, Entry.TextColorProperty, "#1E293B", "#FFFFFF");
        SetThemeColor(entry, VisualElement.BackgroundColorProperty, "#FFFFFF", "#1A2D40");
        return entry;
    }

    private static View CreatePersonalInfoBody()
    {
        // The fixed 130-unit caption column keeps captions aligned across rows; longer caption
        // text wraps rather than widening the column.
        var fields = new Grid
        {
            ColumnSpacing = 10,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(130)),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };

        // Email is shown as a read-only label, so it cannot be edited here, unlike the ID and
        // contact number entries below.
        fields.Add(CreateFieldCaption("Email:", false), 0, 0);

        var email = new Label
        {
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        email.SetBinding(Label.TextProperty, "Email");
        SetThemeColor(email, Label.TextColorProperty, "#1E293B", "#FFFFFF");
        fields.Add(email, 1, 0);

        fields.Add(CreateFieldCaption("ID Number:", true), 0, 1);
        fields.Add(CreateFieldEntry("IdNumber"), 1, 1);

        fields.Add(CreateFieldCaption("Contact No:", true), 0, 2);
        fields.Add(CreateFieldEntry("Cellphone"), 1, 2);

        var saveButton = new Button
        {
            Text = "Save",
            BackgroundColor = Color.FromArgb("#16A34A"),
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.End,
            HeightRequest = 36,
            FontSize = 12,
            Margin = new Thickness(0, 12, 0, 0)
        };
        saveButton.SetBinding(Button.CommandProperty, "SavePersonalInfoCommand");

        var body = CreateSectionBody();
        body.Children.Add(fields);
        body.Children.Add(saveButton);
        return body;
    }

    private static View CreateHistoryBody(string itemsPath, string emptyText, DataTemplate itemTemplate)
    {
        var emptyLabel = new Label
        {
            Text = emptyText,
            FontSize = 12,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 8)
        };
        SetThemeColor(emptyLabel, Label.TextColorProperty, "#64748B", "#B0B0B0");

        // EmptyView only appears when the bound collection has no items; if the path resolves to
        // null the label is shown as well, so a missing list and an empty one look alike.
        var list = new CollectionView
        {
            EmptyView = emptyLabel,
            ItemTemplate = itemTemplate
        };
        list.SetBinding(ItemsView.ItemsSourceProperty, itemsPath);

        var body = CreateSectionBody();
        body.Children.Add(list);
        return body;
    }

    private static object CreateLeagueHistoryItem() => CreateHistoryItem("LeagueName", "DateRange", null);

    private static object CreateAchievementItem() => CreateHistoryItem("Title", "Description", "Date");

    private static object CreatePenaltyItem() => CreateHistoryItem("SanctionType", "Reason", "Date");

    private static object CreateSanctionItem() => CreateHistoryItem("SanctionType", "Reason", "Date");

    /// <summary>
    /// One history row: a bold title, a detail line and, when datePath is given, the date.
    /// </summary>
    private static View CreateHistoryItem(string titlePath, string detailPath, string? datePath)
    {
        var title = new Label { FontAttributes = FontAttributes.Bold };
        title.SetBinding(Label.TextProperty, titlePath);
        var detail = new Label { FontSize = 12 };
        detail.SetBinding(Label.TextProperty, detailPath);
        var item = new VerticalStackLayout { Padding = new Thickness(0, 4), Children = { title, detail } };
        if (datePath is not null)
        {
            var date = new Label { FontSize = 12 };
            date.SetBinding(Label.TextProperty, new Binding(datePath, stringFormat: "{0:dd MMM yyyy}"));
            item.Add(date);
        }
        return item;
    }
}
