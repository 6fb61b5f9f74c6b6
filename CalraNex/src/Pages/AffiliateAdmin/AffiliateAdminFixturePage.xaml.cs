/*
 * Binds the page to the fixture view model and reloads the fixtures every time the page appears,
 * after the base OnAppearing has run.
 */
using CalraNex.ViewModels.AffiliateAdmin;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminFixturePage : ContentPage
{
    private readonly AffiliateAdminFixtureViewModel _model;

    public AffiliateAdminFixturePage(AffiliateAdminFixtureViewModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _model.LoadFixturesAsync();
    }
}
