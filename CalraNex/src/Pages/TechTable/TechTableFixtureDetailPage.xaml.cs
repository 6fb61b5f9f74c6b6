/*
 * Shows fixture details in tech-table mode by reusing the affiliate-admin fixture view model, and
 * reloads the fixture's members each time the page appears.
 */
using CalraNex.ViewModels.AffiliateAdmin;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixtureDetailPage : ContentPage
{
    private TechTableFixtureDetailPage ThisPage = null!;

    private object LoadDataTemplate() =>
        CalraNex.Pages.AffiliateAdmin.AffiliateAdminFixtureDetailPage.CreateMemberItem(ThisPage, "DeleteCurrentMemberCommand");

    public TechTableFixtureDetailPage(AffiliateAdminFixtureDetailViewModel viewModel)
    {
        InitializeComponent();

        // Ensure tech-table mode is on
        viewModel.IsTechTableMode = true;
        // The flag is set before binding, so bindings first evaluate with tech-table mode already
        // on.
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The refresh is skipped when the binding context is null or another type.
        if (BindingContext is AffiliateAdminFixtureDetailViewModel vm)
            await vm.RefreshFixtureMembersAsync();
    }
}
