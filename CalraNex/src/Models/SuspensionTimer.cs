/*
 * Counts down one player's card suspension one second per dispatcher tick and exposes bindable
 * countdown text, colour and emoji. TryCreate parses the card time as whole minutes, builds the
 * timer and starts ticking unless it is asked to start paused. Pause and Resume stop and restart
 * that same dispatcher timer. When a tick finds no time left, it stops the timer, pins
 * TimeRemaining at zero and raises Expired. After Dispose, Pause and Resume do nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CalraNex.Models;

public partial class SuspensionTimer : ObservableObject, IDisposable
{
    // Countdown driven by Dispatcher.CreateTimer(), so each tick runs on the UI dispatcher.
    private Microsoft.Maui.Dispatching.IDispatcherTimer? _timer;
    /// <summary>
    /// Set once by Dispose, which turns later Pause, Resume and Dispose calls into no-ops.
    /// </summary>
    private bool _disposed;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TimeRemainingText))]
    [NotifyPropertyChangedFor(nameof(IsExpired))]
    private TimeSpan _timeRemaining;

    /// <summary>
    /// Written directly in TryCreate's initializer, so no change notification fires there.
    /// </summary>
    private bool _isPaused;

    public string PlayerName { get; init; } = string.Empty;

    public CardColour Colour { get; init; }

    /// <summary>
    /// Zero counts as expired, so the text reads EXPIRED as soon as the count reaches 00:00, one
    /// tick before Expired is raised.
    /// </summary>
    public bool IsExpired => TimeRemaining <= TimeSpan.Zero;

    // Countdown text — prefixed with a pause symbol while paused.
    public string TimeRemainingText => IsExpired
        ? "EXPIRED"
        : _isPaused
            ? $"⏸ {TimeRemaining:mm\\:ss}"
            : TimeRemaining.ToString(@"mm\:ss");

    // CardColour as XAML Color — returned as Microsoft.Maui.Graphics.Color so it binds without a converter.
    public Microsoft.Maui.Graphics.Color CardColour => Colour switch
    {
        CalraNex.Models.CardColour.Yellow => Microsoft.Maui.Graphics.Color.FromArgb("#EAB308"),
        CalraNex.Models.CardColour.Red    => Microsoft.Maui.Graphics.Color.FromArgb("#DC2626"),
        CalraNex.Models.CardColour.Green  => Microsoft.Maui.Graphics.Color.FromArgb("#16A34A"),
        _                                      => Microsoft.Maui.Graphics.Colors.Gray
    };

    /// <summary>
    /// Unknown colours fall back to a generic card emoji.
    /// </summary>
    public string ColourEmoji => Colour switch
    {
        CalraNex.Models.CardColour.Yellow => "🟨",
        CalraNex.Models.CardColour.Red    => "🔴",
        CalraNex.Models.CardColour.Green  => "🟢",
        _                                      => "🃏"
    };

    public bool IsPaused
    {
        get => _isPaused;
        private set
        {
            // SetProperty notifies only on an actual change, and TimeRemainingText depends on
            // _isPaused, so it is re-raised here.
            if (SetProperty(ref _isPaused, value))
                OnPropertyChanged(nameof(TimeRemainingText));
        }
    }

    public event EventHandler? Expired;

    /// <summary>
    /// Parses entry.CardTime as a minutes count and returns a running timer.
    /// When startPaused is true the countdown is held until Resume() is called.
    /// </summary>
    public static SuspensionTimer? TryCreate(CardEventEntry entry, bool startPaused = false)
    {
        if (string.IsNullOrWhiteSpace(entry.CardTime))
            return null;

        // Whole positive minutes only: " 10 " gives 10 minutes, while "1.5", "0" or "-3" return
        // null.
        if (!int.TryParse(entry.CardTime.Trim(), out var minutes) || minutes <= 0)
            return null;

        var timer = new SuspensionTimer
        {
            PlayerName    = entry.PlayerDisplayName,
            Colour        = entry.Colour,
            TimeRemaining = TimeSpan.FromMinutes(minutes),
            _isPaused     = startPaused  // set before StartCountdown so PropertyChanged is not yet wired
        };

        // A paused start creates the dispatcher timer without starting it, so Resume can start it
        // later.
        timer.StartCountdown(startPaused);
        return timer;
    }

    public void Pause()
    {
        if (_isPaused || _disposed) return;
        _timer?.Stop();
        IsPaused = true;
    }

    public void Resume()
    {
        // An expired timer is never restarted.
        if (!_isPaused || _disposed || IsExpired) return;
        IsPaused = false;
        _timer?.Start();
    }

    private void StartCountdown(bool startPaused = false)
    {
        // Application.Current is assumed non-null, and ticks run on its UI dispatcher.
        _timer = Microsoft.Maui.Controls.Application.Current!.Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromSeconds(1);
        _timer.Tick += OnTick;
        if (!startPaused)
            _timer.Start();
    }

    private void OnTick(object? sender, EventArgs e)
    {
        // A 1-minute card needs 60 ticks to reach zero; the 61st tick lands here and raises
        // Expired.
        if (TimeRemaining <= TimeSpan.Zero)
        {
            _timer?.Stop();
            TimeRemaining = TimeSpan.Zero;
            Expired?.Invoke(this, EventArgs.Empty);
            return;
        }
        TimeRemaining = TimeRemaining.Subtract(TimeSpan.FromSeconds(1));
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        if (_timer is not null)
        {
            _timer.Stop();
            // Unhooks the handler so the dispatcher timer no longer references this instance.
            _timer.Tick -= OnTick;
            _timer = null;
        }
    }
}
