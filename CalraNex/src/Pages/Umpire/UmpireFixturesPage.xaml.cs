/*
 * Shows fixtures for an umpire by reusing the shared fixture view model with its assigned-umpire
 * filter forced on, reloading fixtures each time the page appears.
 */
using CalraNex.PageModels.Shared.Fixtures;

namespace CalraNex.Pages.Umpire;

public partial class UmpireFixturesPage : ContentPage
{
    readonly FixtureViewModel _viewModel;

    public UmpireFixturesPage(FixtureViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        // Set in the constructor, so the flag is already on when the first load runs in
        // OnAppearing.
        _viewModel.ForceAssignedUmpireFilter = true;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadFixturesAsync();
    }
}
