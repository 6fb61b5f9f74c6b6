/*
 * Code-behind that binds the dashboard page to its injected page model, applies the themed picker
 * style to the page's resources, and forwards the print and download button clicks to the model's
 * async fixture methods.
 */
using CalraNex.PageModels.TechTable;
using CalraNex.Services;

namespace CalraNex.Pages.TechTable;

public partial class TechTableDashboardPage : ContentPage
{
    public TechTableDashboardPage(TechTableDashboardPageModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        UIThemeService.ApplyThemedPickerStyle(Resources);
    }

    /// <summary>
    /// Casts BindingContext on every access, so it relies on the constructor's model staying the
    /// binding context.
    /// </summary>
    private TechTableDashboardPageModel Vm => (TechTableDashboardPageModel)BindingContext;

    private async void OnPrintClicked(object sender, EventArgs e)
    {
        await Vm.PrintFixturesAsync();
    }

    private async void OnDownloadClicked(object sender, EventArgs e)
    {
        await Vm.DownloadFixturesAsync();
    }
}
