/*
 * Binds to the affiliate-leagues page model and runs its load command each time the page appears;
 * Execute starts the command without awaiting it.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAdminAffiliateLeaguesPage : ContentPage
{
    private readonly FederationAdminAffiliateLeaguesPageModel _model;

    public FederationAdminAffiliateLeaguesPage(FederationAdminAffiliateLeaguesPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _model.LoadAffiliatesCommand.Execute(null);
    }
}
