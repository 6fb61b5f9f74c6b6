/*
 * Builds the page from its XAML and binds it to the page model passed in.
 */
using CalraNex.PageModels;
using Microsoft.Maui.Controls;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminSyncUpPage : ContentPage
{
    public AffiliateAdminSyncUpPage(FederationAdminProvisionMemberPageModel vm)
    {
        InitializeComponent();
        // Bindings in the XAML without their own source resolve against this page model.
        BindingContext = vm;
    }
}
