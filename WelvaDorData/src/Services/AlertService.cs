/*
 * Implements the alert interface without showing anything: ShowAsync completes at once and
 * ConfirmAsync always resolves to false, so any caller awaiting a confirmation takes its false
 * branch.
 */
using WelvaDor.Data.Services.Interfaces;

namespace WelvaDor.Data.Services
{
    public sealed class AlertService : IAlertService
    {
        public Task ShowAsync(string title, string message, string cancel)
        {
            // No-op
            return Task.CompletedTask;
        }

        public Task<bool> ConfirmAsync(string title, string message, string accept, string cancel)
        {
            return Task.FromResult(false);
        }
    }
}
