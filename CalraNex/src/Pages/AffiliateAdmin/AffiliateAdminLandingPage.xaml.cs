/*
 * Shows the affiliate admin landing screen, bound to an injected page model that refreshes
 * whenever the page appears; a Sign Out toolbar item clears stored credentials and replaces the
 * first window's page with a new shell.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminLandingPage : ContentPage
{
    private readonly AffiliateAdminLandingPageModel _pageModel;

    public AffiliateAdminLandingPage(AffiliateAdminLandingPageModel pageModel)
    {
        InitializeComponent();
        _pageModel = pageModel;
        BindingContext = pageModel;

        NavigationPage.SetHasBackButton(this, false);

        var signOutItem = new ToolbarItem { Text = "Sign Out" };
        signOutItem.Clicked += async (s, e) =>
        {
            // Storage errors are swallowed so the swap to the shell still runs.
            try
            {
                SecureStorage.Remove("auth_token");
                SecureStorage.Remove("auth_token_expiry");
                SecureStorage.Remove("user_role");
                SecureStorage.Remove("user_email");
            }
            catch { }
            // With no current application, the null comparison is false and no navigation happens.
            if (Application.Current?.Windows.Count > 0)
                Application.Current.Windows[0].Page = new AppShell();
        };
        ToolbarItems.Add(signOutItem);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Refresh is started without awaiting, so appearing isn't blocked.
        _ = _pageModel.RefreshAsync();
    }
}
