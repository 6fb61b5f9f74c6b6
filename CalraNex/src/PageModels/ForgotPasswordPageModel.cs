using System.ComponentModel;
using System.Security.Cryptography;
using System.Windows.Input;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.Email;
using WelvaDor.Data.Services.Email.Interface;
using WelvaDor.Data.Services.Interfaces;
using Microsoft.Maui.Storage;

namespace CalraNex.PageModels;

/// <summary>
/// Page 1 — email entry + send OTP.
/// On success, navigates to VerifyResetOtpPage?email=... so the email is
/// passed explicitly and is never at risk of being lost across Shell navigations.
/// </summary>
public class ForgotPasswordPageModel : INotifyPropertyChanged
{
    private readonly IAuthService _authService;
    private readonly IAlertService _alertService;
    private readonly IEmailService _emailService;

    public event PropertyChangedEventHandler? PropertyChanged;

    private bool _isBusy;

    private string _email = string.Empty;

    public string Email
    {
        get => _email;
        set { if (_email != value) { _email = value; OnPropertyChanged(); } }
    }

    public bool IsBusy
    {
        get => _isBusy;
        set { if (_isBusy != value) { _isBusy = value; OnPropertyChanged(); } }
    }

    public ICommand SendOtpCommand { get; }
    public ICommand NavigateBackCommand { get; }

    public ForgotPasswordPageModel(
        IAuthService authService,
        IAlertService alertService,
        IEmailService emailService)
    {
        _authService = authService;
        _alertService = alertService;
        _emailService = emailService;

        SendOtpCommand = new Command(async () => await SendOtpAsync());
        NavigateBackCommand = new Command(async () =>
            await Shell.Current.GoToAsync(".."));
    }

    /// <summary>
    /// Sends a six-digit code by email and stores it with a five-minute expiry, keyed by the
    /// trimmed lower-case email.
    /// </summary>
    private async Task SendOtpAsync()
    {
        if (string.IsNullOrWhiteSpace(Email))
        {
            await _alertService.ShowAsync("Validation", "Please enter your email address.", "OK");
            return;
        }

        IsBusy = true;
        try
        {
            var emailKey = Email.Trim().ToLowerInvariant();

            // Clear any stale OTP from a previous request
            SecureStorage.Remove($"reset_otp_{emailKey}");
            // Removed before sending so that, if sending fails, no earlier code for this email
            // remains valid.
            SecureStorage.Remove($"reset_otp_expiry_{emailKey}");

            // Generate OTP
            var otp = RandomNumberGenerator.GetInt32(100_000, 999_999).ToString();
            // Round-trip format, so the expiry can be parsed back exactly as UTC.
            var expiry = DateTime.UtcNow.AddMinutes(5).ToString("O");

            // Send email BEFORE storing — if send fails, no orphan token is left in SecureStorage
            await _emailService.SendAsync(
                toEmail: Email.Trim(),
                toName: Email.Trim(),
                subject: "Your Almetor password reset code",
                htmlBody: EmailTemplate.OtpEmail(otp, 5));

            // Store OTP and expiry only after email is confirmed sent
            await SecureStorage.SetAsync($"reset_otp_{emailKey}", otp);
            // If the first write succeeds and this one throws, a code is left stored without an
            // expiry.
            await SecureStorage.SetAsync($"reset_otp_expiry_{emailKey}", expiry);

            // Pass email explicitly as a query param — no reliance on SecureStorage for Email
            await Shell.Current.GoToAsync(
                $"verifyresetotp?email={Uri.EscapeDataString(Email.Trim())}");
        }
        catch (Exception ex)
        {
            // The inner exception is preferred because it usually carries the transport's real
            // cause.
            var detail = ex.InnerException?.Message ?? ex.Message;
            await _alertService.ShowAsync("Error", $"Could not send verification code: {detail}", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
