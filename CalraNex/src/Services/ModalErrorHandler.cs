/*
 * Shows each handled exception's message in an "Error" alert with an OK button; the alert task is
 * started without being awaited, so HandleError returns at once.
 */
using CalraNex.Services.Interfaces;
using CalraNex.Utilities;
using WelvaDor.Data.Services.Interfaces;

namespace CalraNex.Services;

/// <summary>
/// Error handler that displays errors using modal alerts.
/// </summary>
public class ModalErrorHandler : IErrorHandler
{
    private readonly IAlertService _alertService;

    public ModalErrorHandler(IAlertService alertService)
    {
        _alertService = alertService;
    }

    public void HandleError(Exception ex)
    {
        TaskUtilities.FireAndForgetSafeAsync(_alertService.ShowAsync("Error", ex.Message, "OK"));
    }
}
