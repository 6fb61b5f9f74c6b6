/*
 * Counts down the break that follows a finished chakka, signals its end, then closes itself and
 * hands back the next chakka number. The constructor picks the duration and title from the
 * completed chakka number and starts a one-second dispatcher timer. When the remaining time runs
 * out, the popup shows a status message, flashes the countdown, plays the hooter and starts a
 * short auto-close countdown. Whether the auto-close reaches zero or Skip is clicked,
 * DismissWithNextChakka stops every timer and the audio player before closing.
 */
using CommunityToolkit.Maui.Views;
using CalraNex.Helpers;
using Microsoft.Maui.Dispatching;
using Plugin.Maui.Audio;

namespace CalraNex.Pages.TechTable;

public partial class BreakTimerPopup : Popup
{
    // ── Configuration ────────────────────────────────────────────────────────
    /// <summary>
    /// Returns the correct break duration in minutes for the chakka that just finished.
    /// Break after Chakka 1 = 2 mins, after Chakka 2 = 5 mins (half-time),
    /// after Chakka 3 = 2 mins, after Chakka 4 = 2 mins (default).
    /// </summary>
    private static int BreakMinutesForChakka(int completedChakkaNumber) => completedChakkaNumber switch
    {
        1 => 2,   // after Chakka 1 → 2 min break
        2 => 5,   // after Chakka 2 → 5 min half-time break
        3 => 2,   // after Chakka 3 → 2 min break
        _ => 2    // after Chakka 4 or beyond → 2 min break
    };
    /// <summary>
    /// This is the starting value of the auto-close countdown after the break ends, not the audio
    /// length; the hooter stream plays once with looping off.
    /// </summary>
    private const int HooterDurationSeconds = 5;

    /// <summary>
    /// Returns a display label for the break popup based on which chakka just finished.
    /// </summary>
    private static string BreakLabelForChakka(int completedChakkaNumber) => completedChakkaNumber switch
    {
        2 => "⏸  Half-Time Break",
        _ => $"⏸  Quarter Break — after Chakka {completedChakkaNumber}"
    };
    // ── Fields ───────────────────────────────────────────────────────────────
    private IDispatcherTimer? _breakTimer;
    private IDispatcherTimer? _flashTimer;
    private IDispatcherTimer? _autoCloseTimer;
    private IAudioPlayer? _hooterPlayer;
    /// <summary>
    /// Drops by one second per break tick. A 2-minute break shows 00:00 after 120 ticks, and the
    /// 121st tick triggers expiry.
    /// </summary>
    private TimeSpan _remaining;

    /// <summary>
    /// Counts down from HooterDurationSeconds once the break has expired.
    /// </summary>
    private int _autoCloseSecondsLeft;
    /// <summary>
    /// Toggled on each flash tick to switch the countdown between fully visible and hidden.
    /// </summary>
    private bool _flashState;
    /// <summary>
    /// Kept so the popup can return this value plus one when it closes.
    /// </summary>
    private readonly int _completedChakkaNumber;

    // Named element accessors
    private Label AutoCloseLabelEl => (Label)FindByName("AutoCloseLabel");
    /// <summary>
    /// Each access looks up the element by name again, and the cast throws if that name is missing
    /// or belongs to another element type.
    /// </summary>
    private Button SkipButtonEl => (Button)FindByName("SkipButton");
    private Label BreakDurationLabelEl => (Label)FindByName("BreakDurationLabel");

    // ── Constructor ──────────────────────────────────────────────────────────
    public BreakTimerPopup(int completedChakkaNumber)
    {
        InitializeComponent();
        _completedChakkaNumber = completedChakkaNumber;

        // For example, a completed chakka of 2 gives 5 minutes, and 4 or any higher number gives
        // 2.
        int breakMinutes = BreakMinutesForChakka(completedChakkaNumber);

        // Set dynamic break header and description
        TitleLabel.Text = BreakLabelForChakka(completedChakkaNumber);
        BreakDurationLabelEl.Text = $"Break duration: {breakMinutes} minute{(breakMinutes == 1 ? "" : "s")}";

        // Initialise remaining time from the computed break duration
        _remaining = TimeSpan.FromMinutes(breakMinutes);
        // Shows the full time, such as 05:00, straight away, because the first tick only arrives
        // after one second.
        UpdateCountdownLabel();

        // Initial visibility
        CountdownLabel.TextColor = Colors.White;
        CountdownLabel.IsVisible = true;
        StatusLabel.IsVisible = false;
        AutoCloseLabelEl.IsVisible = false;

        // Started last, so every label is set before the first tick.
        StartBreakTimer();
    }

    // ── Break countdown ──────────────────────────────────────────────────────
    private void StartBreakTimer()
    {
        _breakTimer = Application.Current!.Dispatcher.CreateTimer();
        _breakTimer.Interval = TimeSpan.FromSeconds(1);
        _breakTimer.Tick += OnBreakTick;
        _breakTimer.Start();
    }

    private void OnBreakTick(object? sender, EventArgs e)
    {
        // The check comes before the subtraction, so 00:00 stays on screen for one whole tick
        // before expiry runs.
        if (_remaining <= TimeSpan.Zero)
        {
            // Stopped first so that no later tick can run the expiry steps a second time.
            StopBreakTimer();
            CountdownLabel.Text = "00:00";
            CountdownLabel.TextColor = Color.FromArgb("#DC2626");
            OnBreakExpired();
            return;
        }

        _remaining = _remaining.Subtract(TimeSpan.FromSeconds(1));
        UpdateCountdownLabel();

        // The countdown turns red from 00:30 onwards.
        CountdownLabel.TextColor = _remaining.TotalSeconds <= 30
            ? Color.FromArgb("#DC2626")
            : Colors.White;
    }

    private void StopBreakTimer()
    {
        // Returns at once if the timer is already gone, because StopAllTimers calls this again
        // after expiry has cleared the timer.
        if (_breakTimer is null) return;
        _breakTimer.Stop();
        _breakTimer.Tick -= OnBreakTick;
        _breakTimer = null;
    }

    private void UpdateCountdownLabel()
        => CountdownLabel.Text = _remaining.ToString("mm\\:ss");

    // ── Break expired ────────────────────────────────────────────────────────
    private void OnBreakExpired()
    {
        StatusLabel.Text = "⏰ Break over — next Chakka starting!";
        StatusLabel.TextColor = Color.FromArgb("#EAB308");
        StatusLabel.IsVisible = true;

        StartFlashing();
        StartHooter();
        StartAutoClose();
    }

    // ── Flash countdown label ────────────────────────────────────────────────
    private void StartFlashing()
    {
        _flashState = true;
        _flashTimer = Application.Current!.Dispatcher.CreateTimer();
        // The state starts true, so the first tick hides the label 400 ms after expiry, and it
        // then alternates every 400 ms.
        _flashTimer.Interval = TimeSpan.FromMilliseconds(400);
        _flashTimer.Tick += OnFlashTick;
        _flashTimer.Start();
    }

    private void OnFlashTick(object? sender, EventArgs e)
    {
        _flashState = !_flashState;
        CountdownLabel.Opacity = _flashState ? 1.0 : 0.0;
    }

    private void StopFlashing()
    {
        if (_flashTimer is null) return;
        _flashTimer.Stop();
        _flashTimer.Tick -= OnFlashTick;
        _flashTimer = null;
        // Restores full opacity so the label is not left hidden if flashing stops mid-cycle.
        CountdownLabel.Opacity = 1.0;
    }

    // ── Hooter ───────────────────────────────────────────────────────────────
    private void StartHooter()
    {
        try
        {
            // Any failure while generating, creating or playing the sound is swallowed, and the
            // popup carries on without audio.
            var stream = HooterAudioStream.Generate();
            _hooterPlayer = AudioManager.Current.CreatePlayer(stream);
            _hooterPlayer.Loop = false;
            _hooterPlayer.Play();
        }
        catch
        {
            // Hooter failure is non-fatal
        }
    }

    private void StopHooter()
    {
        if (_hooterPlayer is null) return;
        // Errors from Stop are ignored so that Dispose still runs.
        try { _hooterPlayer.Stop(); } catch { }
        _hooterPlayer.Dispose();
        _hooterPlayer = null;
    }

    // ── Auto-close countdown ─────────────────────────────────────────────────
    private void StartAutoClose()
    {
        _autoCloseSecondsLeft = HooterDurationSeconds;
        UpdateAutoCloseLabel();
        AutoCloseLabelEl.IsVisible = true;
        // Embed the initial countdown inside the button text to save vertical space
        SkipButtonEl.Text = $"Skip ({_autoCloseSecondsLeft}s)";

        _autoCloseTimer = Application.Current!.Dispatcher.CreateTimer();
        _autoCloseTimer.Interval = TimeSpan.FromSeconds(1);
        _autoCloseTimer.Tick += OnAutoCloseTick;
        _autoCloseTimer.Start();
    }

    private void OnAutoCloseTick(object? sender, EventArgs e)
    {
        // With a start of 5, the ticks show 4s, 3s, 2s and 1s, and the fifth tick shows "closing…"
        // and dismisses the popup.
        _autoCloseSecondsLeft--;
        UpdateAutoCloseLabel();
        SkipButtonEl.Text = _autoCloseSecondsLeft > 0 ? $"Skip ({_autoCloseSecondsLeft}s)" : "Skip (closing…)";

        if (_autoCloseSecondsLeft <= 0)
            DismissWithNextChakka();
    }

    private void UpdateAutoCloseLabel()
        => AutoCloseLabelEl.Text = $"Closing automatically in {_autoCloseSecondsLeft}s…";

    // ── Clean-up all timers and sound ────────────────────────────────────────
    private void StopAllTimers()
    {
        StopBreakTimer();
        StopFlashing();
        StopHooter();

        // The auto-close timer is stopped here directly because it has no stop helper of its own.
        if (_autoCloseTimer is not null)
        {
            _autoCloseTimer.Stop();
            _autoCloseTimer.Tick -= OnAutoCloseTick;
            _autoCloseTimer = null;
        }
    }

    private void DismissWithNextChakka()
    {
        // Timers are stopped before Close so that no tick can run after the popup has gone. Close
        // then passes the next chakka number as the popup result, for example 3 after chakka 2.
        StopAllTimers();
        Close(_completedChakkaNumber + 1);
    }

    // ── Skip button ──────────────────────────────────────────────────────────
    private void OnSkipClicked(object? sender, EventArgs e)
        => DismissWithNextChakka();
}
