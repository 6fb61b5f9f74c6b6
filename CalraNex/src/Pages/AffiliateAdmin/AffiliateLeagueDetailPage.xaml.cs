/*
 * Shows one affiliate league through its view model, which serves as the binding context; each
 * time the page appears it asks the model to load the league again.
 */
using CalraNex.ViewModels.AffiliateAdmin;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateLeagueDetailPage : ContentPage
{
    private readonly AffiliateLeagueDetailViewModel _model;

    public AffiliateLeagueDetailPage(AffiliateLeagueDetailViewModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The leagueId query attribute has reached the model by now.
        await _model.LoadLeagueAsync();
    }
}
