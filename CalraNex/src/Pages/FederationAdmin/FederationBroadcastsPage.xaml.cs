/*
 * Shows the page model's broadcasts, reloads them whenever the page appears, and opens the detail
 * page through Shell, either empty for a new broadcast or with the tapped item under the
 * "broadcast" key.
 */
using CalraNex.PageModels;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationBroadcastsPage : ContentPage
{
    private readonly FederationBroadcastsPageModel _viewModel;

    public FederationBroadcastsPage(FederationBroadcastsPageModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning from the detail page reloads the list.
        await _viewModel.LoadBroadcastsAsync();
    }

    private async void OnAddBroadcastClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("FederationBroadcastDetailPage");
    }

    private async void OnBroadcastSelected(object sender, SelectionChangedEventArgs e)
    {
        IReadOnlyList<object> selection = e.CurrentSelection;
        var shape = selection.FirstOrDefault();
        // An empty selection gives null and is skipped; clearing the selection afterwards lets the
        // same item be tapped again.
        if (shape is BroadcastItem broadcast)
        {
            await Shell.Current.GoToAsync("FederationBroadcastDetailPage", new Dictionary<string, object>
            {
                { "broadcast", broadcast }
            });
            ((CollectionView)sender).SelectedItem = null;
        }
    }
}
