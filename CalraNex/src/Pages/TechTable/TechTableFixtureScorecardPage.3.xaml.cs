/*
 * Binds the page to a scorecard view model that uses a stub-token API service and, on each redraw
 * tick, repaints the graphics view matching the active chakka number.
 */
using CalraNex.Services.Api;
using CalraNex.Services.Map;
using CalraNex.ViewModels.TechTable;
using Microsoft.Maui.Layouts;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
{
    public TechTableFixtureScorecardPage()
    {
        InitializeComponent();

        var apiService = new ApiService(new StubTokenService());
        var viewModel = new TechTableFixtureScorecardViewModel(apiService);
        BindingContext = viewModel;

        viewModel.RedrawTimeTick += (_, _) =>
        {
            // Numbers outside 1 to 4 map to null, so no view is invalidated on that tick.
            GraphicsView? clockView = viewModel.ActiveChakkaNumber switch
            {
                1 => ChakkaGraphicsView,
                2 => ChakkaGraphicsView2,
                3 => ChakkaGraphicsView3,
                4 => ChakkaGraphicsView4,
                _ => null
            };

            clockView?.Invalidate();
        };
    }
}
