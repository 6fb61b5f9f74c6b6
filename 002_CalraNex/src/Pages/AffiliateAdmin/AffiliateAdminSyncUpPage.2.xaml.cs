using CalraNex.PageModels;

namespace CalraNex.Pages.AffiliateAdmin
{
    public partial class AffiliateAdminSyncUpPage : ContentPage
    {
        /// <summary>
        /// Parameterless constructor passes null, so BindingContext stays null and the bindings
        /// resolve nothing until a page model is assigned.
        /// </summary>
        public AffiliateAdminSyncUpPage() : this(null!)
        {
        }

        public AffiliateAdminSyncUpPage(AffiliateAdminSyncUpPageModel pageModel)
        {
            InitializeComponent();
            // Replaces any content loaded by InitializeComponent; the layout is built before
            // BindingContext is set.
            Content = BuildSyncUpLayout();
            BindingContext = pageModel;
        }

        private static View BuildSyncUpLayout()
        {
            var pendingSection = new VerticalStackLayout();
            pendingSection.SetBinding(VisualElement.IsVisibleProperty,
                static (AffiliateAdminSyncUpPageModel vm) => vm.HasPendingSync);

            var syncAndLogoutButton = new Button();
            syncAndLogoutButton.SetBinding(Button.CommandProperty,
                static (AffiliateAdminSyncUpPageModel vm) => vm.SyncAndLogoutCommand);
            pendingSection.Children.Add(syncAndLogoutButton);

            // Shown through its own flag rather than negating HasPendingSync, so both sections
            // stay visible or hidden exactly as the page model reports.
            var noPendingSection = new VerticalStackLayout();
            noPendingSection.SetBinding(VisualElement.IsVisibleProperty,
                static (AffiliateAdminSyncUpPageModel vm) => vm.HasNoPendingSync);

            var root = new VerticalStackLayout();
            root.Children.Add(pendingSection);
            root.Children.Add(noPendingSection);
            return root;
        }
    }
}
