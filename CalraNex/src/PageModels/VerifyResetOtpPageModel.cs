/*
 * Completes a password reset by checking a typed code against one held in SecureStorage for the
 * email, then calling the auth service. Email arrives as the Shell query parameter "email".
 * ResetPasswordAsync validates the fields and then looks up the code and its expiry under keys
 * built from the trimmed, lower-cased email. It rejects missing, unparsable, expired or mismatched
 * codes and sends the stored code as the reset token. Both stored keys are removed after the
 * service call whatever its result; on success the offline password data is also cleared before
 * navigating back two pages.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using WelvaDor.Data.Models.Auth;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace CalraNex.PageModels;

/// <summary>
/// Shell copies the "email" query parameter into Email when the page is navigated to.
/// </summary>
[QueryProperty(nameof(Email), "email")]
public class VerifyResetOtpPageModel : INotifyPropertyChanged
{
    private readonly IAuthService               _authService;
    private readonly IAlertService              _alertService;
    private readonly ISqliteAspNetUserService   _sqliteAspNetUserService;

    private string _email           = string.Empty;
    private string _otp             = string.Empty;
    private string _newPassword     = string.Empty;
    private string _confirmPassword = string.Empty;
    private bool   _isBusy;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Email
    {
        get => _email;
        // Each setter raises PropertyChanged only when the value actually changes.
        set { if (_email != value) { _email = value; OnPropertyChanged(); } }
    }

    public string Otp
    {
        get => _otp;
        set { if (_otp != value) { _otp = value; OnPropertyChanged(); } }
    }

    public string NewPassword
    {
        get => _newPassword;
        set { if (_newPassword != value) { _newPassword = value; OnPropertyChanged(); } }
    }

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set { if (_confirmPassword != value) { _confirmPassword = value; OnPropertyChanged(); } }
    }

    public bool IsBusy
    {
        get => _isBusy;
        set { if (_isBusy != value) { _isBusy = value; OnPropertyChanged(); } }
    }

    public ICommand ResetPasswordCommand { get; }
    public ICommand NavigateBackCommand  { get; }

    public VerifyResetOtpPageModel(
        IAuthService             authService,
        IAlertService            alertService,
        ISqliteAspNetUserService sqliteAspNetUserService)
    {
        _authService               = authService;
        _alertService              = alertService;
        _sqliteAspNetUserService   = sqliteAspNetUserService;

        ResetPasswordCommand = new Command(async () => await ResetPasswordAsync());
        NavigateBackCommand  = new Command(async () => await Shell.Current.GoToAsync(".."));
    }

    /// <summary>
    /// The local field checks run before IsBusy is set, so validation failures never show the busy
    /// state.
    /// </summary>
    private async Task ResetPasswordAsync()
    {
        if (string.IsNullOrWhiteSpace(Otp))
        {
            await _alertService.ShowAsync("Validation", "Please enter the verification code.", "OK");
            return;
        }

        // A whitespace-only entry fails the first test; for example, "abc12" has 5 characters and
        // is rejected.
        if (string.IsNullOrWhiteSpace(NewPassword) || NewPassword.Length < 6)
        {
            await _alertService.ShowAsync("Validation", "New password must be at least 6 characters.", "OK");
            return;
        }

        // Plain string comparison, so the match is exact and case-sensitive.
        if (NewPassword != ConfirmPassword)
        {
            await _alertService.ShowAsync("Validation", "Passwords do not match.", "OK");
            return;
        }

        IsBusy = true;
        try
        {
            // Validate OTP stored in SecureStorage
            var emailKey   = Email.Trim().ToLowerInvariant();
            var storedOtp  = await SecureStorage.GetAsync($"reset_otp_{emailKey}");
            var expiryStr  = await SecureStorage.GetAsync($"reset_otp_expiry_{emailKey}");

            if (string.IsNullOrEmpty(storedOtp) || string.IsNullOrEmpty(expiryStr))
            {
                await _alertService.ShowAsync("Invalid Code", "No verification code found. Please request a new one.", "OK");
                return;
            }

            // RoundtripKind keeps the DateTimeKind recorded in the string for the comparison with
            // UtcNow. A value that does not parse is handled the same as an expired one: both keys
            // are removed and the page goes back.
            if (!DateTime.TryParse(expiryStr, null,
                    System.Globalization.DateTimeStyles.RoundtripKind, out var expiry) ||
                DateTime.UtcNow > expiry)
            {
                SecureStorage.Remove($"reset_otp_{emailKey}");
                SecureStorage.Remove($"reset_otp_expiry_{emailKey}");
                await _alertService.ShowAsync("Code Expired",
                    "The verification code has expired. Please request a new one.", "OK");
                await Shell.Current.GoToAsync("..");
                return;
            }

            // Only the typed code is trimmed. A wrong code leaves the stored one in place, so the
            // user can try again until it expires.
            if (storedOtp != Otp.Trim())
            {
                await _alertService.ShowAsync("Invalid Code", "The verification code is incorrect. Please try again.", "OK");
                return;
            }

            // OTP valid — pass it directly as the reset token
            var request = new ResetRequest
            {
                Email    = Email.Trim(),
                Password = NewPassword,
                Token    = storedOtp
            };

            // The token sent is the stored code itself, which the earlier checks have shown to
            // match the typed one.
            var result = await _authService.ResetPasswordAsync(request);

            // Clear OTP from SecureStorage regardless of outcome
            SecureStorage.Remove($"reset_otp_{emailKey}");
            // Removing the keys here means a second attempt after a failed reset needs a new code.
            SecureStorage.Remove($"reset_otp_expiry_{emailKey}");

            if (result.Succeeded)
            {
                // Invalidate the cached offline password hash so the old password
                // can no longer be used to sign in via the offline path.
                SecureStorage.Remove($"offline_pw_hash_{emailKey}");
                try
                {
                    // Overwrites the local offline credentials with empty values; any exception is
                    // swallowed, so success is still reported.
                    await _sqliteAspNetUserService.SaveOfflineCredentialsAsync(Email.Trim(), string.Empty, string.Empty);
                }
                catch { /* best-effort */ }
                await _alertService.ShowAsync("Success", "Your password has been reset. You can now sign in.", "OK");
                // "../.." pops two pages off the Shell navigation stack.
                await Shell.Current.GoToAsync("../..");
            }
            else
            {
                // Falls back to a generic message when the service gives no error text.
                var msg = result.ErrorMessage ?? "Password reset failed. Please try again.";
                await _alertService.ShowAsync("Reset Failed", msg, "OK");
            }
        }
        catch (Exception ex)
        {
            // Also catches SecureStorage and navigation failures, showing the exception message to
            // the user.
            await _alertService.ShowAsync("Error", "An error occurred: " + ex.Message, "OK");
        }
        finally
        {
            // Runs on every path after IsBusy was set, including the early returns inside the try.
            IsBusy = false;
        }
    }

    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
