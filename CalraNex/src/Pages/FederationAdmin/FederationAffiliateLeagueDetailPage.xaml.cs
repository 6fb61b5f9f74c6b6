using CalraNex.ViewModels.FederationAdmin;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAffiliateLeagueDetailPage : ContentPage
{
    private readonly FederationAffiliateLeagueDetailViewModel _model;

    public FederationAffiliateLeagueDetailPage(FederationAffiliateLeagueDetailViewModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the leagues reload on return.
        await _model.LoadLeaguesAsync();
    }
}
