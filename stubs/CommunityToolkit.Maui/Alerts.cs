// Stand-in for CommunityToolkit.Maui's Toast and Snackbar: Show puts the text in AlertMessages.Shown,
// where a platform head prints it (there is no native toast or snackbar here).
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public class SnackbarOptions
    {
        public Color BackgroundColor { get; set; } = Colors.LightGray;
        public Color TextColor { get; set; } = Colors.Black;
        public Color ActionButtonTextColor { get; set; } = Colors.Black;
        public CornerRadius CornerRadius { get; set; } = new(4);
        public Microsoft.Maui.Font Font { get; set; } = Microsoft.Maui.Font.SystemFontOfSize(14);
        public Microsoft.Maui.Font ActionButtonFont { get; set; } = Microsoft.Maui.Font.SystemFontOfSize(14);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public static class AlertMessages
    {
        /// <summary>Every toast and snackbar text shown, in order.</summary>
        public static ObservableCollection<string> Shown { get; } = new();
    }

    public class Toast
    {
        public string Text { get; private init; } = string.Empty;
        public ToastDuration Duration { get; private init; }
        public double TextSize { get; private init; }

        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new() { Text = message, Duration = duration, TextSize = textSize };

        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            AlertMessages.Shown.Add(Text);
            return Task.CompletedTask;
        }
    }

    public class Snackbar
    {
        public string Text { get; private init; } = string.Empty;
        public Action? Action { get; private init; }
        public string ActionButtonText { get; private init; } = "OK";
        public TimeSpan Duration { get; private init; }
        public SnackbarOptions VisualOptions { get; private init; } = new();

        public static Snackbar Make(string message, Action? action = null, string actionButtonText = "OK",
            TimeSpan? duration = null, SnackbarOptions? visualOptions = null)
            => new()
            {
                Text = message,
                Action = action,
                ActionButtonText = actionButtonText,
                Duration = duration ?? TimeSpan.FromSeconds(3),
                VisualOptions = visualOptions ?? new SnackbarOptions(),
            };

        /// <summary>
        /// The action is never run and nothing waits out Duration: Show only records the text and
        /// completes at once. In CommunityToolkit.Maui the snackbar stays up for Duration and runs
        /// the action when its button is tapped.
        /// </summary>
        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            AlertMessages.Shown.Add(Text);
            return Task.CompletedTask;
        }
    }
}
