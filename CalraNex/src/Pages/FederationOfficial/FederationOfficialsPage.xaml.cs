using CalraNex.PageModels.FederationOfficial;

namespace CalraNex.Pages.FederationOfficial;

public partial class FederationOfficialsPage : ContentPage
{
    private readonly FederationOfficialPageModel _model;

    public FederationOfficialsPage(FederationOfficialPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the officials reload on return.
        await _model.InitialiseAsync();
    }
}
