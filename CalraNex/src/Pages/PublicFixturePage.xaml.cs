using CalraNex.ViewModels;

namespace CalraNex.Pages;

public partial class PublicFixturePage : ContentPage
{
    private readonly PublicFixtureViewModel _model;

    public PublicFixturePage(PublicFixtureViewModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the fixtures reload.
        await _model.LoadFixturesAsync();
    }
}
