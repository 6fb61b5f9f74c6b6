using CalraNex.PageModels.Shared;

namespace CalraNex.Pages.Shared;

public partial class LeagueStandingsPage : ContentPage
{
    private readonly LeagueStandingsPageModel _model;

    public LeagueStandingsPage(LeagueStandingsPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the standings reload.
        await _model.InitialiseAsync();
    }
}
