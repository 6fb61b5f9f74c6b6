using System.Threading.Tasks;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Helpers; // Needed for WinUIDialogHelper

namespace CalraNex.Services
{
    /// <summary>
    /// Provides MAUI-based alert and confirmation services.
    /// Uses custom WinUIDialogHelper to ensure dialogs are on top of all other windows on Windows.
    /// </summary>
    public sealed class MauiAlertService : IAlertService
    {
        /// <summary>
        /// Passing null for the second button gives a single-button alert.
        /// </summary>
        public async Task ShowAsync(string title, string message, string cancel)
        {
            // Use custom dialog so it appears on top of all other windows
            await WinUIDialogHelper.ShowAlertAsync(title, message, cancel, null);
        }

        /// <summary>
        /// The dialog helper's boolean result is passed straight through as the confirmation
        /// result.
        /// </summary>
        public async Task<bool> ConfirmAsync(string title, string message, string accept, string cancel)
        {
            // Returns true if user pressed 'accept', false if they pressed 'cancel'
            return await WinUIDialogHelper.ShowAlertAsync(title, message, accept, cancel);
        }
    }
}
