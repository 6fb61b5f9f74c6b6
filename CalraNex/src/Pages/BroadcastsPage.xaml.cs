/*
 * A page bound to an injected page model that reloads broadcasts every time it appears and, when a
 * broadcast is tapped, opens the detail route with that item passed as a parameter.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages;

public partial class BroadcastsPage : ContentPage
{
    private readonly BroadcastsPageModel _viewModel;

    public BroadcastsPage(BroadcastsPageModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.LoadBroadcastsAsync();
    }

    private async void OnBroadcastSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is BroadcastItem broadcast)
        {
            // Selection is cleared afterwards so the same item can be tapped again; the resulting
            // empty-selection event fails the type check and is ignored.
            await Shell.Current.GoToAsync("BroadcastDetailPage",
                new Dictionary<string, object> { ["broadcast"] = broadcast });
            ((CollectionView)sender!).SelectedItem = null;
        }
    }
}
