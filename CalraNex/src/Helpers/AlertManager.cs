/*
 * Runs a confirmation dialog on the main thread through MainThread.InvokeOnMainThreadAsync and
 * returns whatever bool WinUIDialogHelper.ShowAlertAsync yields.
 */
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;

namespace CalraNex.Helpers
{
    public class AlertManager
    {
        public static async Task<bool> ShowConfirmationAsync(string title, string message, string accept, string cancel)
        {
            return await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                return await WinUIDialogHelper.ShowAlertAsync(title, message, accept, cancel);
            });
        }
    }
}
