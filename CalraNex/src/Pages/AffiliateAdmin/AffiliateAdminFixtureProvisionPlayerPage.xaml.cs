/*
 * Builds this page's XAML layout and binds it to the view model passed into the constructor.
 */
using CalraNex.ViewModels.AffiliateAdmin;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminFixtureProvisionPlayerPage : ContentPage
{
    public AffiliateAdminFixtureProvisionPlayerPage(AffiliateAdminFixtureProvisionPlayerViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
