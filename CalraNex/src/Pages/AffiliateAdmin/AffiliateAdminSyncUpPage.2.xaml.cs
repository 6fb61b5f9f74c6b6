/*
 * Builds a sync-up screen entirely in code. It shows pending local changes grouped by kind, or a
 * sync-and-sign-out button when nothing is pending. The constructor replaces the page content with
 * this layout and then sets the page model as binding context. Every binding below resolves
 * against that model, mostly by property name. OnAppearing runs the model's load command so the
 * lists are refreshed each time the page is shown.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.AffiliateAdmin
{
    public partial class AffiliateAdminSyncUpPage : ContentPage
    {
        /// <summary>
        /// Passes null, so BindingContext stays null, no binding shows data, and the cast in
        /// OnAppearing yields null, which skips the load.
        /// </summary>
        public AffiliateAdminSyncUpPage() : this(null!)
        {
        }

        public AffiliateAdminSyncUpPage(AffiliateAdminSyncUpPageModel pageModel)
        {
            InitializeComponent();
            // Assigning Content here replaces whatever content InitializeComponent set up.
            Content = BuildSyncUpLayout();
            // The views built above inherit this context, so their string paths are looked up on
            // the page model.
            BindingContext = pageModel;
        }

        // The pending changes are read each time the page comes on screen, as the version in .3 does in its OnAppearing.
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as AffiliateAdminSyncUpPageModel)?.LoadCommand.Execute(null);
        }

        private static View BuildSyncUpLayout()
        {
            var pendingSection = new VerticalStackLayout();
            // Each of the two top sections takes its visibility from its own page model property.
            pendingSection.SetBinding(VisualElement.IsVisibleProperty,
                static (AffiliateAdminSyncUpPageModel vm) => vm.HasPendingSync);

            var syncUpNowButton = new Button { Text = "Sync Now" };
            syncUpNowButton.SetBinding(Button.CommandProperty, "SyncUpNowCommand"); // a generated command: bound by its name
            pendingSection.Children.Add(syncUpNowButton);
            pendingSection.Children.Add(BuildPendingList("Administrators", "AffiliateAdmins", "HasAffiliateAdmins", "SyncUpAffiliateAdminsCommand", "DiscardAffiliateAdminsCommand", "MemberFullname", "AdminAffiliateName"));
            pendingSection.Children.Add(BuildPendingList("Teams", "Teams", "HasTeams", "SyncUpTeamsCommand", "DiscardTeamsCommand", "AffiliateLeagueName"));
            pendingSection.Children.Add(BuildPendingList("Team Members", "TeamMembers", "HasTeamMembers", "SyncUpTeamMembersCommand", "DiscardTeamMembersCommand", "FullName", "AffiliateLeagueName", "PlayerNumber"));
            pendingSection.Children.Add(BuildPendingList("Members", "Members", "HasMembers", "SyncUpMembersCommand", "DiscardMembersCommand", "FullName", "IdNumber", "Cellphone"));
            // A null upload command means no Upload button, so Fixture Members and Fixtures offer
            // only Discard.
            pendingSection.Children.Add(BuildPendingList("Fixture Members", "FixtureMemberUpdates", "HasFixtureMemberUpdates", null, "DiscardFixtureMembersCommand", "MemberFullname", "FederationFixtureId"));
            pendingSection.Children.Add(BuildPendingList("Fixtures", "Fixtures", "HasFixtures", null, "DiscardFixturesCommand", "HomeLeagueName", "AwayLeagueName", "FixtureDateTime"));

            var noPendingSection = new VerticalStackLayout();
            noPendingSection.SetBinding(VisualElement.IsVisibleProperty,
                static (AffiliateAdminSyncUpPageModel vm) => vm.HasNoPendingSync);

            // Sign-out is offered once nothing is pending, as its command allows.
            var syncAndLogoutButton = new Button { Text = "Sync & Sign Out" };
            syncAndLogoutButton.SetBinding(Button.CommandProperty,
                static (AffiliateAdminSyncUpPageModel vm) => vm.SyncAndLogoutCommand);
            noPendingSection.Children.Add(syncAndLogoutButton);

            var root = new VerticalStackLayout();
            root.Children.Add(pendingSection);
            root.Children.Add(noPendingSection);
            return root;
        }

        // One kind of pending change: its rows (the fields named), then its upload (where the page model has one) and discard.
        private static View BuildPendingList(string title, string items, string hasItems, string? uploadCommand, string discardCommand, params string[] fields)
        {
            var section = new VerticalStackLayout();
            // A kind with no pending items is hidden, so empty kinds take no space.
            section.SetBinding(VisualElement.IsVisibleProperty, hasItems);
            section.Children.Add(new Label { Text = title, FontAttributes = FontAttributes.Bold });

            var list = new CollectionView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    // One label is made per field name, in the order given, each bound to that
                    // property of the row's item. For example, a Members row shows FullName,
                    // IdNumber and Cellphone side by side.
                    var row = new HorizontalStackLayout { Spacing = 8 };
                    foreach (var field in fields)
                    {
                        var label = new Label();
                        label.SetBinding(Label.TextProperty, field);
                        row.Children.Add(label);
                    }
                    return row;
                })
            };
            // The items string names the page model collection shown in this list.
            list.SetBinding(ItemsView.ItemsSourceProperty, items);
            section.Children.Add(list);

            // Upload is placed before Discard. For title "Teams" the buttons read "Upload Teams"
            // and "Discard Teams".
            foreach (var (text, command) in new[] { ("Upload " + title, uploadCommand), ("Discard " + title, discardCommand) })
            {
                // Skips the Upload button for kinds that were given no upload command.
                if (command == null) continue;
                var button = new Button { Text = text };
                button.SetBinding(Button.CommandProperty, command);
                section.Children.Add(button);
            }
            return section;
        }
    }
}
