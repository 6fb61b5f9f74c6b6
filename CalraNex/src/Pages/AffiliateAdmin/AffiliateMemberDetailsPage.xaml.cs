/*
 * Builds the page's XAML layout, then uses the given page model, possibly null, as its binding
 * context.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateMemberDetailsPage : ContentPage
{
    public AffiliateMemberDetailsPage(AffiliateMemberDetailsPageModel? viewModel = null)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
