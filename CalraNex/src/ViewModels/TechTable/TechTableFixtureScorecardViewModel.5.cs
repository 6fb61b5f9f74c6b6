/*
 * Holds the bindable state of a fixture scorecard view model: the fixture id and record, status
 * text, busy and sign-off flags, the walkover choice, home and away scores, per-chakka active
 * flags and start/end times, countdown state, and staff names. Every field carries
 * CommunityToolkit's ObservableProperty, so the generator emits a public property whose setter
 * raises PropertyChanged only when the new value differs. NotifyPropertyChangedFor also raises it
 * for derived properties, so bindings to those refresh without setters of their own.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.ViewModels.TechTable;

public partial class TechTableFixtureScorecardViewModel : ObservableObject, IDisposable
{
    [ObservableProperty]
    private int _fixtureId;

    /// <summary>
    /// Replacing the fixture record also notifies FixtureDateText, so a date shown from the fixture
    /// follows the swap.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FixtureDateText))]
    private SqliteFederationFixture? _fixture;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// One flag drives both IsNotSignedOff and IsEditingAllowed, so bindings that lock editing
    /// refresh whenever sign-off changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotSignedOff))]
    [NotifyPropertyChangedFor(nameof(IsEditingAllowed))]
    private bool _isSignedOff;

    [ObservableProperty]
    private bool _isWalkOver;

    [ObservableProperty]
    private int _walkOverWinnerIndex;

    [ObservableProperty]
    private int _homeScore;

    [ObservableProperty]
    private int _awayScore;

    [ObservableProperty]
    private bool _isChakkaOneActive;

    [ObservableProperty]
    private bool _isChakkaTwoActive;

    [ObservableProperty]
    private bool _isChakkaThreeActive;

    [ObservableProperty]
    private bool _isChakkaFourActive;

    [ObservableProperty]
    private DateTime? _chakkaOneStartedAt;

    [ObservableProperty]
    private DateTime? _chakkaOneEndedAt;

    [ObservableProperty]
    private DateTime? _chakkaTwoStartedAt;

    [ObservableProperty]
    private DateTime? _chakkaTwoEndedAt;

    [ObservableProperty]
    private DateTime? _chakkaThreeStartedAt;

    [ObservableProperty]
    private DateTime? _chakkaThreeEndedAt;

    [ObservableProperty]
    private DateTime? _chakkaFourStartedAt;

    [ObservableProperty]
    private DateTime? _chakkaFourEndedAt;

    /// <summary>
    /// Each changed value also notifies ChakkaTimerText, so the shown countdown updates on every
    /// assignment that alters the remaining time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ChakkaTimerText))]
    private TimeSpan _chakkaTimeRemaining;

    [ObservableProperty]
    private bool _isChakkaTimerRunning;

    [ObservableProperty]
    private bool _isChakkaTimerVisible;

    [ObservableProperty]
    private bool _isTimeUp;

    [ObservableProperty]
    private bool _flashVisible;

    /// <summary>
    /// Both the home coach and home manager names notify the home display and presence properties,
    /// so setting or clearing either one refreshes them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HomeAssignedPersonnelDisplay))]
    [NotifyPropertyChangedFor(nameof(HasHomeAssignedPersonnel))]
    private string? _homeCoachFullname;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HomeAssignedPersonnelDisplay))]
    [NotifyPropertyChangedFor(nameof(HasHomeAssignedPersonnel))]
    private string? _homeManagerFullname;

    /// <summary>
    /// The away coach name notifies the away display and presence properties in the same way.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AwayAssignedPersonnelDisplay))]
    [NotifyPropertyChangedFor(nameof(HasAwayAssignedPersonnel))]
    private string? _awayCoachFullname;
}
