using CommunityToolkit.Mvvm.ComponentModel;

namespace CalraNex.Models;

/// <summary>
/// A single role + signatory name + remarks + sign-off state for the scorecard confirmation page.
/// </summary>
public partial class SignOffEntry : ObservableObject
{
    /// <summary>The umpire/scorer role label, e.g. "Umpire 1", "Reserve", "Match Scorer".</summary>
    public string Role { get; init; } = string.Empty;

    /// <summary>
    /// Setting HasSigned also raises HasNotSigned, so both bindings stay in step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNotSigned))]
    private bool _hasSigned;

    [ObservableProperty]
    private string _signatoryName = string.Empty;

    /// <summary>
    /// Whitespace-only remarks count as none, so HasRemarks stays false.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasRemarks))]
    private string _remarks = string.Empty;

    /// <summary>
    /// Null means not signed, and SignedAtText is then empty. A value at 14:23:59 shows as "14:23"
    /// in 24-hour time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SignedAtText))]
    private DateTime? _signedAt;

    /// <summary>XAML-friendly inverse of HasSigned.</summary>
    public bool HasNotSigned => !HasSigned;

    /// <summary>Human-readable sign-off time, e.g. "14:23". Empty when not signed.</summary>
    public string SignedAtText => SignedAt.HasValue ? SignedAt.Value.ToString("HH:mm") : string.Empty;

    /// <summary>True once remarks text has been entered.</summary>
    public bool HasRemarks => !string.IsNullOrWhiteSpace(Remarks);
}
