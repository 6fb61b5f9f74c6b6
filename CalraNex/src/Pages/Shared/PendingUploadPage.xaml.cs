using CalraNex.PageModels.Shared;

namespace CalraNex.Pages.Shared;

public partial class PendingUploadPage : ContentPage
{
    private readonly PendingUploadsPageModel _model;

    public PendingUploadPage(PendingUploadsPageModel model)
    {
        InitializeComponent();
        _model = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so the pending uploads reload.
        await _model.InitialiseAsync();
    }
}
