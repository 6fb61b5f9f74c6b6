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

    private void OnCheckForUpdatesClicked(object? sender, EventArgs e)
    {
    }
}
