/*
 * A content page that binds its XAML to the page model passed into its constructor.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminSyncUpPage : ContentPage
{
    public AffiliateAdminSyncUpPage(AffiliateAdminSyncUpPageModel pageModel)
    {
        InitializeComponent();
        BindingContext = pageModel;
    }
}
