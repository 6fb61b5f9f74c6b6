/*
 * Schedules an asynchronous callback on the main thread and awaits its completion.
 */
namespace CalraNex;

public static class ToastHelper
{
    public static async Task ShowToastAsync(string message)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
        });
    }
}
