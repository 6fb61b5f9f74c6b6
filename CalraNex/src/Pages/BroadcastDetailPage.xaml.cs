/*
 * MAUI page that loads its XAML layout, then binds it to the page model passed to its constructor.
 */
using Microsoft.Maui.Controls;
using CalraNex.PageModels;

namespace CalraNex.Pages;

public partial class BroadcastDetailPage : ContentPage
{
    public BroadcastDetailPage(BroadcastDetailPageModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
