/*
 * Builds the page's XAML-defined controls, then binds them to the page model passed into its
 * constructor.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAdminProvisionMemberPage
{
    public FederationAdminProvisionMemberPage(FederationAdminProvisionMemberPageModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
