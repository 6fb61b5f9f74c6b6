/*
 * Collects a sign-off for a role, either as a PIN checked by a supplied async verifier or, with no
 * verifier, as a typed full name. Confirm closes with a SignOffResult of identity plus trimmed
 * remarks; Cancel closes with null.
 */
using CommunityToolkit.Maui.Views;

namespace CalraNex.Pages.TechTable;

public partial class SignOffPopup : Popup
{
    private readonly Func<string, Task<string>>? _otpVerifier;

    public SignOffPopup(string role, string? assignedNamesHint = null, Func<string, Task<string>>? otpVerifier = null)
    {
        InitializeComponent();

        TitleLabel.Text = $"Sign Off — {role}";
        _otpVerifier = otpVerifier;

        if (!string.IsNullOrWhiteSpace(assignedNamesHint))
        {
            AssignedNameHint.Text = assignedNamesHint;
            AssignedNameHint.IsVisible = true;
        }

        // Without a verifier, the PIN entry becomes a visible, plain-keyboard name field of up to
        // 200 characters.
        if (otpVerifier == null)
        {
            PinEntry.IsPassword = false;
            PinEntry.Keyboard = Keyboard.Default;
            PinEntry.Placeholder = "Full name";
            PinEntry.MaxLength = 200;
        }
    }

    private void OnCancelClicked(object? sender, EventArgs e)
        => Close(null);

    private async void OnConfirmClicked(object? sender, EventArgs e)
    {
        // Whitespace-only input trims to empty and is rejected before any verifier call.
        var input = PinEntry.Text?.Trim() ?? string.Empty;

        if (string.IsNullOrWhiteSpace(input))
        {
            PinEntry.BackgroundColor = Color.FromArgb("#7F1D1D");
            ValidationLabel.Text     = _otpVerifier != null ? "PIN is required." : "Name is required.";
            ValidationLabel.IsVisible = true;
            return;
        }

        if (_otpVerifier != null)
        {
            ValidationLabel.IsVisible = false;
            var memberId = await _otpVerifier(input);

            // A null id means the PIN was rejected, so the popup stays open for a retry.
            if (memberId == null)
            {
                PinEntry.BackgroundColor  = Color.FromArgb("#7F1D1D");
                ValidationLabel.Text      = "Invalid PIN. Please check and try again.";
                ValidationLabel.IsVisible = true;
                return;
            }

            Close(new Models.SignOffResult(memberId, RemarksEntry.Text?.Trim() ?? string.Empty));
        }
        else
        {
            // In name mode the trimmed input itself is the signer identity.
            Close(new Models.SignOffResult(input, RemarksEntry.Text?.Trim() ?? string.Empty));
        }
    }
}
