/*
 * MAUI page whose XAML binds to the page model passed in, with the back button hidden.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAdminMemberDetailPage : ContentPage
{
    public FederationAdminMemberDetailPage(FederationAdminMemberDetailPageModel pageModel)
    {
        InitializeComponent();
        // Bindings declared in the XAML resolve against this model.
        BindingContext = pageModel;
        NavigationPage.SetHasBackButton(this, false);
    }
}
