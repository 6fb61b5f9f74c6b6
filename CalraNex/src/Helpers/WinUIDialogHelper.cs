using System.Threading;

namespace CalraNex.Helpers;

/// <summary>
/// Shows WinUI ContentDialogs for MAUI pages. It returns false instead of throwing when no window
/// or XAML root is available.
/// </summary>
internal static class WinUIDialogHelper
{
    /// <summary>
    /// A count of 1 lets only one dialog be on screen at a time. The finally block releases it even
    /// if showing the dialog throws.
    /// </summary>
    private static readonly SemaphoreSlim _dialogSemaphore = new SemaphoreSlim(1, 1);

#if WINDOWS
    internal static Task<Microsoft.UI.Xaml.XamlRoot?> GetXamlRootAsync() =>
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Only the first application window is used as the dialog host.
            var window = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault();
            return (window?.Handler?.PlatformView as Microsoft.UI.Xaml.Window)?.Content?.XamlRoot;
        });
#endif

    internal static async Task<bool> ShowAlertAsync(string title, string message, string accept, string? cancel = null)
    {
#if !WINDOWS
        // Other platforms: the page of the first application window shows the alert.
        var page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        for (int i = 0; page is null && i < 10; i++)
        {
            await Task.Delay(200);
            page = Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        }

        if (page is null) return false;

        await _dialogSemaphore.WaitAsync();
        try
        {
            return await page.Dispatcher.DispatchAsync(async () =>
            {
                if (cancel is not null)
                    return await page.DisplayAlertAsync(title, message, accept, cancel);

                await page.DisplayAlertAsync(title, message, accept);
                return true;
            });
        }
        finally
        {
            _dialogSemaphore.Release();
        }
#else
        var xamlRoot = await GetXamlRootAsync();

        if (xamlRoot is null)
        {
            // Retry after short delays - window may still be initializing
            for (int i = 0; i < 10; i++)
            {
                await Task.Delay(200);
                xamlRoot = await GetXamlRootAsync();
                if (xamlRoot is not null) break;
            }
        }

        // With no root, the caller gets false, the same result as pressing cancel.
        if (xamlRoot is null) return false;

        // Serialize dialog display to avoid "dialog already open" exceptions
        await _dialogSemaphore.WaitAsync();
        try
        {
            return await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The root is read again on the main thread. If that fails, the root found earlier
                // is used.
                var dialogRoot = await GetXamlRootAsync() ?? xamlRoot;
                var dialog = new Microsoft.UI.Xaml.Controls.ContentDialog { Title = title, Content = message, XamlRoot = dialogRoot };

                if (cancel is not null)
                {
                    dialog.PrimaryButtonText = accept;
                    dialog.CloseButtonText = cancel;
                    dialog.DefaultButton = Microsoft.UI.Xaml.Controls.ContentDialogButton.Primary;
                }
                else
                {
                    dialog.CloseButtonText = accept;
                }

                try
                {
                    var result = await dialog.ShowAsync();
                    // A single-button dialog has no cancel choice, so any close counts as
                    // accepted.
                    return cancel is null || result == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary;
                }
                catch (System.Runtime.InteropServices.COMException ex) when (ex.HResult == unchecked((int)0x80000019))
                {
                    // Another dialog is already open, skip this one
                    return false;
                }
            });
        }
        finally
        {
            _dialogSemaphore.Release();
        }
#endif
    }
}
