/*
 * Shows and hides a loading overlay with a message. Both calls post their UI changes to the main
 * thread, so background work can call them directly.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;

namespace CalraNex.Controls;

public partial class LoadingOverlay : ContentView
{
    public LoadingOverlay()
    {
        InitializeComponent();
    }

    public void Show(string message = "Loading...")
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            LoadingMessageLabel.Text = message;
            LoadingOverlayRoot.IsVisible = true;
        });
    }

    public void Hide()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            LoadingOverlayRoot.IsVisible = false;
        });
    }
}
