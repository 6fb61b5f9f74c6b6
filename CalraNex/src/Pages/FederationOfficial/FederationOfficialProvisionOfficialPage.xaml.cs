/*
 * Loads the page layout from XAML and binds it to a page model passed in through the constructor.
 */
using CalraNex.PageModels.FederationOfficial;
using Microsoft.Maui.Controls;

namespace CalraNex.Pages.FederationOfficial;

public partial class FederationOfficialProvisionOfficialPage : ContentPage
{
    public FederationOfficialProvisionOfficialPage(
        FederationProvisionOfficialPageModel pageModel)
    {
        InitializeComponent();
        // XAML bindings on this page and its child elements resolve against this page model.
        BindingContext = pageModel;
    }
}
