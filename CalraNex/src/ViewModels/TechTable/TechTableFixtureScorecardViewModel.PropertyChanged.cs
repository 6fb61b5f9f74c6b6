/*
 * Keeps the scorecard's data-bound derived properties in step with their inputs. Each partial
 * method is a hook that the CommunityToolkit [ObservableProperty] generator calls after the
 * matching property's value changes. It raises PropertyChanged for the computed properties listed,
 * so bound views read their getters again. Setting FixtureId is the only hook that starts work, by
 * launching a database load, while the others only send notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using CalraNex.Models;
using CalraNex.Services;
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Helpers;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace CalraNex.ViewModels.TechTable;

/// <summary>
/// ViewModel for the scorecard screen. Loads all fixture data from SQLite via
/// LoadAsync and renders read-only scorecard panels for both teams.
/// </summary>
public partial class TechTableFixtureScorecardViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Turning the stopwatch on or off touches both the per-chakka timer visibility and the time-up
    /// flags, so all eight are raised again.
    /// </summary>
    partial void OnEnableChakkaStopwatchChanged(bool value)
    {
        OnPropertyChanged(nameof(IsChakkaOneTimerVisible));
        OnPropertyChanged(nameof(IsChakkaTwoTimerVisible));
        OnPropertyChanged(nameof(IsChakkaThreeTimerVisible));
        OnPropertyChanged(nameof(IsChakkaFourTimerVisible));
        OnPropertyChanged(nameof(IsChakkaOneTimeUp));
        OnPropertyChanged(nameof(IsChakkaTwoTimeUp));
        OnPropertyChanged(nameof(IsChakkaThreeTimeUp));
        OnPropertyChanged(nameof(IsChakkaFourTimeUp));
    }

    // ── FixtureId: triggers DB load when set ──────────────────────────────────

    partial void OnFixtureIdChanged(int value)
    {
        // The load task is discarded so the setter returns at once. Ids of zero or below start no
        // load and leave earlier data in place. The generated setter only calls this hook when the
        // value differs, so setting the same id again does not reload.
        if (value > 0) { _ = LoadFixtureAsync(value); }
    }

    /// <summary>
    /// A walk-over changes editing permission and the sign-off summary as well as the winner label,
    /// so the count text, badge colour and all-signed-off flag are refreshed together.
    /// </summary>
    partial void OnIsWalkOverChanged(bool value)
    {
        OnPropertyChanged(nameof(IsNotWalkOver));
        OnPropertyChanged(nameof(IsEditingAllowed));
        OnPropertyChanged(nameof(WalkOverWinnerName));
        OnPropertyChanged(nameof(SignedOffCountText));
        OnPropertyChanged(nameof(SignOffBadgeColor));
        OnPropertyChanged(nameof(WalkOverAllSignedOff));
    }

    /// <summary>
    /// Only the winner label is raised when the selected winner index changes.
    /// </summary>
    partial void OnWalkOverWinnerIndexChanged(int value) => OnPropertyChanged(nameof(WalkOverWinnerName));

    /// <summary>
    /// Each chakka repeats this pattern: its active flag leads to its card colour, enabled state
    /// and button colour being raised.
    /// </summary>
    partial void OnIsChakkaOneActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(ChakkaOneCardColor));
        OnPropertyChanged(nameof(IsChakkaOneEnabled));
        OnPropertyChanged(nameof(ChakkaOneButtonColor));
    }

    partial void OnIsChakkaTwoActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(ChakkaTwoCardColor));
        OnPropertyChanged(nameof(IsChakkaTwoEnabled));
        OnPropertyChanged(nameof(ChakkaTwoButtonColor));
    }

    partial void OnIsChakkaThreeActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(ChakkaThreeCardColor));
        OnPropertyChanged(nameof(IsChakkaThreeEnabled));
        OnPropertyChanged(nameof(ChakkaThreeButtonColor));
    }

    partial void OnIsChakkaFourActiveChanged(bool value)
    {
        OnPropertyChanged(nameof(ChakkaFourCardColor));
        OnPropertyChanged(nameof(IsChakkaFourEnabled));
        OnPropertyChanged(nameof(ChakkaFourButtonColor));
    }

    /// <summary>
    /// Ending a chakka raises its own enabled state and the next one's. One's end time reaches two,
    /// two's reaches three, and three's reaches four, which chains the chakkas in order.
    /// </summary>
    partial void OnChakkaOneEndedAtChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(Q1EndedText));
        OnPropertyChanged(nameof(IsChakkaOneEnabled));
        OnPropertyChanged(nameof(IsChakkaTwoEnabled));
        OnPropertyChanged(nameof(ChakkaOneButtonColor));
    }

    partial void OnChakkaTwoEndedAtChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(Q2EndedText));
        OnPropertyChanged(nameof(IsChakkaTwoEnabled));
        OnPropertyChanged(nameof(IsChakkaThreeEnabled));
        OnPropertyChanged(nameof(ChakkaTwoButtonColor));
    }

    partial void OnChakkaThreeEndedAtChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(Q3EndedText));
        OnPropertyChanged(nameof(IsChakkaThreeEnabled));
        OnPropertyChanged(nameof(IsChakkaFourEnabled));
        OnPropertyChanged(nameof(ChakkaThreeButtonColor));
    }

    /// <summary>
    /// The fourth chakka has no next chakka, so only its own state is raised.
    /// </summary>
    partial void OnChakkaFourEndedAtChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(Q4EndedText));
        OnPropertyChanged(nameof(IsChakkaFourEnabled));
        OnPropertyChanged(nameof(ChakkaFourButtonColor));
    }

    /// <summary>
    /// A change in the running timer raises the enabled state of every chakka, not only the current
    /// one.
    /// </summary>
    partial void OnIsChakkaTimerRunningChanged(bool value)
    {
        OnPropertyChanged(nameof(IsChakkaOneEnabled));
        OnPropertyChanged(nameof(IsChakkaTwoEnabled));
        OnPropertyChanged(nameof(IsChakkaThreeEnabled));
        OnPropertyChanged(nameof(IsChakkaFourEnabled));
    }

    partial void OnIsChakkaTimerVisibleChanged(bool value)
    {
        OnPropertyChanged(nameof(IsChakkaOneTimerVisible));
        OnPropertyChanged(nameof(IsChakkaTwoTimerVisible));
        OnPropertyChanged(nameof(IsChakkaThreeTimerVisible));
        OnPropertyChanged(nameof(IsChakkaFourTimerVisible));
    }

    /// <summary>
    /// Time-up raises both the time-up flags and the card colours for all four chakkas.
    /// </summary>
    partial void OnIsTimeUpChanged(bool value)
    {
        OnPropertyChanged(nameof(IsChakkaOneTimeUp));
        OnPropertyChanged(nameof(IsChakkaTwoTimeUp));
        OnPropertyChanged(nameof(IsChakkaThreeTimeUp));
        OnPropertyChanged(nameof(IsChakkaFourTimeUp));
        OnPropertyChanged(nameof(ChakkaOneCardColor));
        OnPropertyChanged(nameof(ChakkaTwoCardColor));
        OnPropertyChanged(nameof(ChakkaThreeCardColor));
        OnPropertyChanged(nameof(ChakkaFourCardColor));
    }

    /// <summary>
    /// Each change of FlashVisible raises all four card colours, so the views read every card
    /// colour again on each toggle.
    /// </summary>
    partial void OnFlashVisibleChanged(bool value)
    {
        OnPropertyChanged(nameof(ChakkaOneCardColor));
        OnPropertyChanged(nameof(ChakkaTwoCardColor));
        OnPropertyChanged(nameof(ChakkaThreeCardColor));
        OnPropertyChanged(nameof(ChakkaFourCardColor));
    }
}
