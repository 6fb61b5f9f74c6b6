namespace CalraNex.Helpers;

/// <summary>
/// Helper for developers to quickly navigate to test pages in dev builds.
/// </summary>
public static class DebugNavigation
{
    /// <summary>
    /// Currently does nothing.
    /// </summary>
    public static async Task NavigateToMicroserviceTest()
    {
        // Returns an already completed task, so the caller continues synchronously.
        await Task.CompletedTask;
    }
}
