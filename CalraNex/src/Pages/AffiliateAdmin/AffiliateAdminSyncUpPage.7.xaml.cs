/*
 * Loads the page's XAML layout, then binds the page to the page model passed in.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminSyncUpPage : ContentPage
{
    public AffiliateAdminSyncUpPage(FederationAdminProvisionMemberPageModel viewModel)
    {
        InitializeComponent();
        // Set after InitializeComponent, so XAML bindings resolve against this model.
        BindingContext = viewModel;
    }
}
