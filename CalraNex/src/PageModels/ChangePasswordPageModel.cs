/*
 * View model for a password change page. Saving is allowed only while the device is online and a
 * stored token has an expiry in the future. A save first checks the current password with a
 * credential check, then sends a reset request carrying the new password. On success it clears the
 * fields, sends a notification email in the background, shows an alert and navigates to the main
 * route. Connectivity events re-run the availability check, and InitializeAsync sets the first
 * availability state.
 */
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Email.Interface;
using WelvaDor.Data.Services.Email;
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CalraNex.Helpers;

namespace CalraNex.PageModels;

public partial class ChangePasswordPageModel : ObservableObject
{
    private readonly IAuthService _authService;
    private readonly IAlertService _alertService;
    private readonly IConnectivityService _connectivityService;
    private readonly IEmailService _emailService;

    /// <summary>
    /// NotifyCanExecuteChangedFor makes every edit re-query CanSave, so the Save button enables or
    /// disables as the user types.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _currentPassword = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _newPassword = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private string _confirmPassword = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isBusy;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <summary>
    /// Not derived from StatusMessage; every path that sets or clears the message sets this flag
    /// alongside it.
    /// </summary>
    [ObservableProperty]
    private bool _hasStatusMessage;

    /// <summary>
    /// Starts false, so Save stays disabled until InitializeAsync or a connectivity event runs
    /// UpdateAvailability.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
    private bool _isAvailable;

    [ObservableProperty]
    private string _unavailableMessage = string.Empty;

    public ChangePasswordPageModel(IAuthService authService, IAlertService alertService, IConnectivityService connectivityService, IEmailService emailService)
    {
        _authService = authService;
        _alertService = alertService;
        _connectivityService = connectivityService;
        _emailService = emailService;

        _connectivityService.ConnectivityChanged += OnConnectivityChanged;
    }

    private void OnConnectivityChanged(object? sender, bool isOnline)
    {
        // Property setters raise change notifications that the UI binds to, so the update is
        // marshalled onto the main thread. No token state is passed, so UpdateAvailability reads
        // it again from storage.
        MainThread.BeginInvokeOnMainThread(() => UpdateAvailability(isOnline));
    }

    public async Task InitializeAsync()
    {
        // Check if user has an active token (session expired scenario)
        var token = await SecureStorage.GetAsync("auth_token");
        var expiryStr = await SecureStorage.GetAsync("auth_token_expiry");

        bool tokenActive = false;
        // A missing token or an unparseable expiry leaves tokenActive false. RoundtripKind keeps
        // the kind of a round-trip formatted timestamp, such as one ending in Z, when it is
        // compared with UtcNow.
        if (!string.IsNullOrEmpty(token) && DateTime.TryParse(expiryStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out var expiry))
        {
            tokenActive = expiry > DateTime.UtcNow;
        }

        UpdateAvailability(_connectivityService.IsOnline, tokenActive);
    }

    private void UpdateAvailability(bool isOnline, bool? tokenActive = null)
    {
        // Null means the caller gave no token state. The storage reads then block until they
        // return.
        if (tokenActive == null)
        {
            // Re-check token synchronously (acceptable for quick local IO)
            var token = SecureStorage.GetAsync("auth_token").GetAwaiter().GetResult();
            var expiryStr = SecureStorage.GetAsync("auth_token_expiry").GetAwaiter().GetResult();
            tokenActive = !string.IsNullOrEmpty(token) && DateTime.TryParse(expiryStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out var exp) && exp > DateTime.UtcNow;
        }

        // Offline is checked first, so a device that is offline with an expired session shows only
        // the offline message.
        if (!isOnline)
        {
            IsAvailable = false;
            UnavailableMessage = "You are offline. An internet connection is required to change your password.";
        }
        else if (tokenActive == false)
        {
            IsAvailable = false;
            UnavailableMessage = "Your session has expired. Please log in again to change your password.";
        }
        else
        {
            IsAvailable = true;
            UnavailableMessage = string.Empty;
        }
    }

    /// <summary>
    /// Fields that hold only whitespace count as empty.
    /// </summary>
    private bool CanSave => !IsBusy && IsAvailable &&
                            !string.IsNullOrWhiteSpace(CurrentPassword) &&
                            !string.IsNullOrWhiteSpace(NewPassword) &&
                            !string.IsNullOrWhiteSpace(ConfirmPassword);

    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAsync()
    {
        // The match is checked before the length, so "abc" and "abd" report a mismatch. The length
        // counts characters without trimming, so "12345" is rejected and "123456" passes.
        if (NewPassword != ConfirmPassword)
        {
            StatusMessage = "New password and confirmation do not match.";
            HasStatusMessage = true;
            return;
        }

        if (NewPassword.Length < 6)
        {
            StatusMessage = "New password must be at least 6 characters.";
            HasStatusMessage = true;
            return;
        }

        // IsBusy makes CanSave false, which disables Save and blocks a second run while the awaits
        // are pending.
        IsBusy = true;
        StatusMessage = string.Empty;
        HasStatusMessage = false;

        try
        {
            var email = await _authService.GetCurrentUserEmailAsync();

            // Early returns inside the try still pass through finally, which resets IsBusy.
            if (string.IsNullOrWhiteSpace(email))
            {
                StatusMessage = "Unable to determine current user. Please log in again.";
                HasStatusMessage = true;
                return;
            }

            // Verify current password
            var model = await _authService.ValidateCredentialsAsync(email, CurrentPassword);
            // A null model means the credentials were rejected.
            if (model is null)
            {
                StatusMessage = "Current password is incorrect.";
                HasStatusMessage = true;
                return;
            }

            // Send password reset with new password
            var request = new WelvaDor.Data.Models.Auth.ResetRequest
            {
                Email = email,
                Password = NewPassword,
                Token = string.Empty
            };

            // The token is left empty. The current-password check above is the only verification
            // this method does before sending the request.
            var result = await _authService.ResetPasswordAsync(request);

            if (result.Succeeded)
            {
                // Clearing the fields also makes CanSave false again.
                CurrentPassword = string.Empty;
                NewPassword = string.Empty;
                ConfirmPassword = string.Empty;

                // Email notification (fire and forget)
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await _emailService.SendAsync(email, email, "Your Chakka password was changed",
                            EmailTemplate.PasswordChangedEmail(email));
                    }
                    catch { /* ignore */ }
                });

                await _alertService.ShowAsync("Password Changed", "Your password has been updated successfully.", "OK");
                await Shell.Current.GoToAsync("//main");
            }
            else
            {
                // Falls back to a generic message when the service gives no error text.
                StatusMessage = result.ErrorMessage ?? "Failed to change password. Please try again.";
                HasStatusMessage = true;
            }
        }
        catch (Exception ex)
        {
            // Catches any exception from the services or from navigation and shows its message on
            // the page.
            StatusMessage = $"An error occurred: {ex.Message}";
            HasStatusMessage = true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        // Leaves without saving, and the entered fields are not cleared.
        await Shell.Current.GoToAsync("//main");
    }
}
