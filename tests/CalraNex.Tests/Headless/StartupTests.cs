// Starts CalraNex through MauiProgram with the headless head's platform pieces (dispatcher, Essentials, window, text screen).
using CalraNex.Headless;

namespace CalraNex.Tests.Headless;

[Collection("app")]
public class StartupTests(StandIns standIns)
{
    [Fact]
    public void App_opens_on_the_main_page_and_its_login_button_shows_the_login_page()
    {
        var (app, screen) = standIns.StartApp();
        Assert.IsType<CalraNex.Pages.MainPage>(app.CurrentPage);

        screen.Execute("tap Login");
        app.Settle();

        Assert.IsType<CalraNex.Pages.LoginPage>(app.CurrentPage);
        Assert.Contains("\"Enter email\"", screen.Render());
    }
}
