namespace CalraNex;

public class NavigationService
{
    /// <summary>
    /// Ensure `/login` is the ONLY route on the stack.
    /// On Windows this gives us a clean, single-window experience
    /// so the user can't go back to protected pages.
    /// </summary>
    public static async Task SafeNavigateToLoginPageAsync()
    {
        // With an empty stack, go to "main" first so the absolute login route has a shell to
        // reset.
        if (Shell.Current.Navigation.NavigationStack.Count == 0)
        {
            await Shell.Current.GoToAsync("main");
        }

        // The "///" prefix makes this an absolute route, replacing the stack rather than pushing.
        await Shell.Current.GoToAsync("///login");
    }
}
