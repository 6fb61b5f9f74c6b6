/*
 * Binds the change-password view to its injected page model and keeps a reference to it so
 * initialization can be re-run whenever the page appears.
 */
using CalraNex.PageModels;
using CommunityToolkit.Mvvm.Input;
using Syncfusion.Maui.Expander;

namespace CalraNex.Pages;

public partial class ChangePasswordPage : ContentPage
{
    private readonly ChangePasswordPageModel _viewModel;

    public ChangePasswordPage(ChangePasswordPageModel model)
    {
        InitializeComponent();
        _viewModel = model;
        BindingContext = model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not just the first, so the model reloads when the user returns
        // to the page.
        await _viewModel.InitializeAsync();
    }
}
