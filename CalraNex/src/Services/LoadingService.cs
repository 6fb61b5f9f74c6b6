using CalraNex.Controls;
using CalraNex.Services.Interfaces;

namespace CalraNex.Services;

/// <summary>
/// Implementation of loading overlay service that manages loading state and overlay display.
/// </summary>
public class LoadingService : ILoadingService
{
    /// <summary>
    /// One overlay is cached per host page and rebuilt whenever the current page changes.
    /// </summary>
    private LoadingOverlay? _loadingOverlay;
    private ContentPage? _hostPage;

    public LoadingService()
    {

    }

    public void Show(string message = "Loading...")
    {
        // Show and Hide are queued to the main thread, so calling them from a worker thread is
        // allowed, and they run in the order they were called.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                if (Application.Current?.MainPage == null)
                    return;

                ContentPage? page = Application.Current.MainPage switch
                {
                    Shell shell => shell.CurrentPage as ContentPage,
                    _ => Application.Current.MainPage as ContentPage
                };

                if (page == null)
                    return;

                // Invalidate cache if the page instance changed (e.g. after shell rebuild
                // on login/logout) so we re-attach to the new Grid instead of reusing a
                // reference to a Grid that is no longer in the visual tree.
                if (_loadingOverlay != null && !ReferenceEquals(_hostPage, page))
                {
                    _loadingOverlay = null;
                    _hostPage = null;
                }

                // The page content is only changed the first time an overlay is attached; after
                // that, later Show calls just update the message.
                if (_loadingOverlay == null)
                {
                    _loadingOverlay = new LoadingOverlay();
                    _hostPage = page;

                    // Add overlay to page content
                    if (page.Content is Grid grid)
                    {
                        // The overlay is added last, so it is drawn above the grid's existing
                        // children.
                        Grid.SetColumn(_loadingOverlay, 0);
                        Grid.SetRow(_loadingOverlay, 0);
                        // Span all columns/rows so the overlay covers the full page,
                        // not just the first row and column.
                        Grid.SetColumnSpan(_loadingOverlay, System.Math.Max(1, grid.ColumnDefinitions.Count));
                        // Max(1, ...) covers grids with no explicit definitions, whose count is
                        // zero.
                        Grid.SetRowSpan(_loadingOverlay, System.Math.Max(1, grid.RowDefinitions.Count));
                        grid.Add(_loadingOverlay);
                    }
                    else if (page.Content is AbsoluteLayout absoluteLayout)
                    {
                        absoluteLayout.Add(_loadingOverlay);
                        AbsoluteLayout.SetLayoutBounds(_loadingOverlay, new Microsoft.Maui.Graphics.Rect(0, 0, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(_loadingOverlay, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);
                    }
                    else if (page.Content is not AbsoluteLayout)
                    {
                        // The existing content is moved into an absolute layout scaled to the full
                        // page, with the overlay stacked over it.
                        var pageContent = page.Content;
                        var overlayHost = new AbsoluteLayout();

                        if (pageContent is not null)
                        {
                            overlayHost.Add(pageContent);
                            AbsoluteLayout.SetLayoutBounds(pageContent, new Microsoft.Maui.Graphics.Rect(0, 0, 1, 1));
                            AbsoluteLayout.SetLayoutFlags(pageContent, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);
                        }

                        overlayHost.Add(_loadingOverlay);
                        AbsoluteLayout.SetLayoutBounds(_loadingOverlay, new Microsoft.Maui.Graphics.Rect(0, 0, 1, 1));
                        AbsoluteLayout.SetLayoutFlags(_loadingOverlay, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);
                        page.Content = overlayHost;
                    }
                }

                _loadingOverlay?.Show(message);
            }
            catch (Exception ex)
            {
                // Don't throw - loading overlay failures shouldn't crash the app
                System.Console.WriteLine($"Error showing loading overlay: {ex.Message}");
            }
        });
    }

    public void Hide()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                _loadingOverlay?.Hide();
            }
            catch (Exception ex)
            {
                // Don't throw
                System.Console.WriteLine($"Error hiding loading overlay: {ex.Message}");
            }
        });
    }
}
