/*
 * Builds the page's XAML-declared interface, then makes the supplied page model its binding
 * source.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationBroadcastDetailPage : ContentPage
{
    public FederationBroadcastDetailPage(FederationBroadcastDetailPageModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
