/*
 * Binds the page to its view model and, each time it appears, shows the login or the logout button
 * depending on whether a stored auth token exists, then runs the view model's appearing command.
 * The login click polls for the shell's current page handler before it navigates to the login
 * route on the main thread. The logout click hands off to the shell's logout routine when an app
 * shell is found, and otherwise only refreshes the buttons.
 */
using CalraNex.PageModels;

namespace CalraNex.Pages;

public partial class MainPage : ContentPage
{
    private readonly MainPageModel _viewModel;

    public MainPage(MainPageModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The buttons are set from the stored token before the view model's appearing work starts.
        await UpdateButtonVisibilityAsync();
        await _viewModel.AppearingCommand.ExecuteAsync(null);
    }

    private async Task UpdateButtonVisibilityAsync()
    {
        string? token = null;
        try
        {
            // A missing key is treated as logged out, and so is an empty token.
            token = await SecureStorage.GetAsync("auth_token");
        }
        catch (KeyNotFoundException)
        {
            token = null;
        }
        var isLoggedIn = !string.IsNullOrEmpty(token);
        LoginButton.IsVisible = !isLoggedIn;
        LogoutButton.IsVisible = isLoggedIn;
    }

    private async void OnLoginClicked(object sender, EventArgs e)
    {
        try
        {
            // Wait for Shell.Current.CurrentItem?.CurrentItem?.Handler before navigation.
            var handlerTimeout = Task.Delay(10_000);
            var handlerAttempts = 0;
            while (Shell.Current.CurrentItem?.CurrentItem?.Handler == null && !handlerTimeout.IsCompleted)
            {
                handlerAttempts++;
                await Task.Delay(50);
            }
            if (handlerTimeout.IsCompleted)
            {
                Console.WriteLine($"[MainPage] Handler still null after {handlerAttempts} attempts. Attempting navigation anyway.");
            }
            else
            {
                Console.WriteLine($"[MainPage] Handler ready after {handlerAttempts} attempts ({handlerAttempts * 50}ms).");
            }

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    if (OperatingSystem.IsAndroid())
                    {
                        await Shell.Current.GoToAsync("login");
                    }
                    else
                    {
                        await Shell.Current.GoToAsync("//main");
                        await Task.Delay(300);
                        await Shell.Current.GoToAsync("login");
                    }
                }
                catch (Exception navEx)
                {
                    Console.WriteLine($"[MainPage] Navigation failed: {navEx.Message}");
                    // The rethrow goes through the awaited main-thread call to the outer catch,
                    // which logs the stack trace.
                    throw;
                }
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[MainPage] Error in OnLoginClicked: {ex.Message}\n{ex.StackTrace}");
        }
    }

    private async void OnLogoutClicked(object sender, EventArgs e)
    {
        // Call the global logout handler in AppShell
        if (Application.Current?.MainPage is AppShell appShell || Shell.Current is AppShell)
        {
            // When both are an AppShell, Application.Current.MainPage is used before
            // Shell.Current.
            if (Application.Current?.MainPage is AppShell shell)
                await shell.PerformLogoutAsync();
            else if (Shell.Current is AppShell shellCurrent)
                await shellCurrent.PerformLogoutAsync();
        }
        else
        {
            await UpdateButtonVisibilityAsync();
        }
    }

}
