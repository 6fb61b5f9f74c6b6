using Microsoft.Extensions.DependencyInjection;

namespace CalraNex.Pages;

public partial class AboutPage : ContentPage
{
    public AboutPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Read on each appearance; the label stays empty until the page is first shown.
        var version = AppInfo.VersionString;
        var build = AppInfo.BuildString;
        VersionLabel.Text = $"Version {version} (Build {build})";
    }

    private async void OnCheckForUpdatesClicked(object? sender, EventArgs e)
    {
        // Not silent: the user is told the result, including "up to date" and a failed check.
        await MauiProgram.ServiceProvider.GetRequiredService<Services.IAppUpdateService>().CheckForUpdatesAsync(silent: false);
    }
}
