/*
 * Shows a red prompt banner above the current Shell page and returns true if the user chose the
 * sync action or false for the later action. ShowSyncPendingBannerAsync swaps the page content for
 * a two-row grid that holds the banner and the original content, then waits for a button.
 * DismissAsync then puts the original content back. The three nullable fields carry the page,
 * wrapper and saved content from show to dismiss, and the semaphore lets only one call work
 * between those two steps, so the fields never belong to two banners at once.
 */
using CalraNex.Helpers;
using CalraNex.Services.Interfaces;

namespace CalraNex.Services;

public class SyncBannerService : ISyncBannerService
{
    private Grid?            _wrapper;
    private View?            _savedContent;
    private ContentPage?     _targetPage;
    private readonly SemaphoreSlim _bannerGate = new(1, 1);

    public async Task<bool> ShowSyncPendingBannerAsync(
        string message,
        string syncUpPendingText = "Sync Up Pending",
        string laterText         = "Later")
    {
        // RunContinuationsAsynchronously stops the code awaiting this task, including the
        // dismissal, from running inline inside a button's Clicked handler.
        var tcs = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        // Only one banner is shown at a time; a later request waits until the current one is dismissed.
        await _bannerGate.WaitAsync().ConfigureAwait(false);

        // Awaited so that the banner is in place, or the result is already set to false, before
        // the wait for the user begins.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try
            {
                _targetPage = Shell.Current?.CurrentPage as ContentPage;
                if (_targetPage == null)
                {
                    FileLogger.Log("[SyncBannerService] CurrentPage is not a ContentPage — skipping banner.");
                    tcs.TrySetResult(false);
                    return;
                }

                // The content is cleared from the page before it is added to the wrapper, so it
                // never has the page and the grid as parents at once.
                _savedContent  = _targetPage.Content;
                _targetPage.Content = null; // detach without disposing

                _wrapper = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Auto),
                        new RowDefinition(GridLength.Star),
                    }
                };

                var bannerView = BuildBanner(message, syncUpPendingText, laterText, tcs);
                Grid.SetRow(bannerView, 0);
                _wrapper.Add(bannerView);

                // A page with no content gets a wrapper that holds only the banner.
                if (_savedContent != null)
                {
                    Grid.SetRow(_savedContent, 1);
                    _wrapper.Add(_savedContent);
                }

                _targetPage.Content = _wrapper;
            }
            catch (Exception ex)
            {
                // Any fields set before the failure stay in place, so the following DismissAsync
                // can still return the saved content to the page.
                FileLogger.Log($"[SyncBannerService] Error showing banner: {ex.Message}");
                tcs.TrySetResult(false);
            }
        });

        try
        {
            // There is no timeout: this completes only when a button is pressed or when showing
            // the banner failed.
            var result = await tcs.Task.ConfigureAwait(false);
            // Dismissal runs before the gate is released, so the next banner starts with cleared
            // fields.
            await DismissAsync().ConfigureAwait(false);
            return result;
        }
        finally
        {
            _bannerGate.Release();
        }
    }

    /// <summary>
    /// Leaves the page alone when showing was skipped. Otherwise it first removes the saved content
    /// from the wrapper so that content can become the page content again. The fields are cleared
    /// in every case.
    /// </summary>
    private async Task DismissAsync()
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            try
            {
                if (_targetPage == null || _wrapper == null) return;

                if (_savedContent != null)
                    _wrapper.Remove(_savedContent);

                _targetPage.Content = _savedContent;
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[SyncBannerService] Error dismissing banner: {ex.Message}");
            }
            finally
            {
                _targetPage = null;
                _wrapper    = null;
                _savedContent = null;
            }
        });
    }

    /// <summary>
    /// Both buttons complete the same task with TrySetResult, so only the first click counts and
    /// later clicks are ignored.
    /// </summary>
    private static View BuildBanner(
        string message, string syncNowText, string laterText,
        TaskCompletionSource<bool> tcs)
    {
        var messageLabel = new Label
        {
            Text            = message,
            TextColor       = Colors.White,
            FontSize        = 13,
            LineBreakMode   = LineBreakMode.WordWrap,
            VerticalOptions = LayoutOptions.Center,
        };

        var syncNowBtn = new Button
        {
            Text            = syncNowText,
            BackgroundColor = Colors.White,
            TextColor       = Color.FromArgb("#7F1D1D"),
            CornerRadius    = 6,
            FontSize        = 12,
            FontAttributes  = FontAttributes.Bold,
            Padding         = new Thickness(14, 0),
            HeightRequest   = 34,
            VerticalOptions = LayoutOptions.Center,
        };
        syncNowBtn.Clicked += (_, _) => tcs.TrySetResult(true);

        var laterBtn = new Button
        {
            Text            = laterText,
            BackgroundColor = Colors.Transparent,
            TextColor       = Colors.White,
            BorderColor     = Colors.White,
            BorderWidth     = 1,
            CornerRadius    = 6,
            FontSize        = 12,
            Padding         = new Thickness(14, 0),
            HeightRequest   = 34,
            VerticalOptions = LayoutOptions.Center,
        };
        laterBtn.Clicked += (_, _) => tcs.TrySetResult(false);

        var buttonStack = new HorizontalStackLayout
        {
            Spacing         = 8,
            VerticalOptions = LayoutOptions.Center,
            Children        = { syncNowBtn, laterBtn }
        };

        // The star column lets the message take the remaining width and wrap, while the auto
        // column keeps the buttons at their natural size.
        var inner = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
            },
            ColumnSpacing = 12,
            Padding = new Thickness(16, 10),
        };
        inner.Add(messageLabel, 0, 0);
        inner.Add(buttonStack,  1, 0);

        // Semi-transparent red banner background (AARRGGBB).
        return new Border
        {
            BackgroundColor = Color.FromArgb("#CCF87171"),
            StrokeThickness = 0,
            Padding         = 0,
            Content         = inner,
        };
    }
}
