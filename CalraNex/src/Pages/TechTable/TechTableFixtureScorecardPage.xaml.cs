/*
 * Code-behind for a match scorecard page that turns taps into view-model calls, mostly after a
 * confirmation prompt or a popup that collects the details. The Shell hands in a fixture id
 * through the query, and the page copies it onto the view model. While the view model reports the
 * match clock running, Shell navigation away from the page is blocked. The view model sends two
 * signals back to the page: one redraws four graphics views, the other opens a break popup whose
 * chosen chakka number is passed back. The constructor subscribes first, and OnAppearing and
 * OnDisappearing then detach and reattach the named handlers around each visit.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Models;
using CalraNex.ViewModels.TechTable;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// Used for every confirmation and notice the page shows, so prompts go through one service
    /// rather than DisplayAlert.
    /// </summary>
    private readonly IAlertService _alertService;

    /// <summary>
    /// Shell.Current must already exist when the page is built, because the Navigating subscription
    /// below reads it directly.
    /// </summary>
    public TechTableFixtureScorecardPage(TechTableFixtureScorecardViewModel viewModel, IAlertService alertService)
    {
        InitializeComponent();
        _alertService = alertService;
        BindingContext = viewModel;

        Shell.Current.Navigating += OnShellNavigating;

        // Every timer redraw signal invalidates all four graphics views, whichever chakka is
        // active, so each one repaints from the view model's current state.
        viewModel.TimerDrawableInvalidated += (_, _) =>
        {
            ChakkaGraphicsView.Invalidate();
            ChakkaGraphicsView2.Invalidate();
            ChakkaGraphicsView3.Invalidate();
            ChakkaGraphicsView4.Invalidate();
        };

        viewModel.BreakTimerRequested += OnBreakTimerRequested;
    }

    /// <summary>
    /// Runs on every Shell navigation while subscribed; a source the Shell reports as Unknown
    /// passes through untouched, and every other source is checked against the running clock.
    /// </summary>
    private async void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        if (e.Source == ShellNavigationSource.Unknown)
            return;
        
        if (BindingContext is TechTableFixtureScorecardViewModel vm && vm.IsChakkaTimerRunning)
        {
            // The cancel is recorded while the deferral is held, and completing the deferral lets
            // the Shell finish handling the cancelled navigation before the alert is awaited.
            var deferral = e.GetDeferral();
            e.Cancel();
            deferral.Complete();
            await _alertService.ShowAsync("Match In Progress",
                "Navigation is disabled while the clock is running.", "OK");
        }
    }

    /// <summary>
    /// Subscribes again when the page comes back after another page was shown over it; removing
    /// first keeps the constructor's subscriptions from being doubled on the first appearance.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        Shell.Current.Navigating -= OnShellNavigating;
        Shell.Current.Navigating += OnShellNavigating;
        if (BindingContext is TechTableFixtureScorecardViewModel vm)
        {
            vm.BreakTimerRequested -= OnBreakTimerRequested;
            vm.BreakTimerRequested += OnBreakTimerRequested;
        }
    }

    /// <summary>
    /// Unsubscribing here stops the Shell and the view model from invoking this page after it has
    /// left the screen; OnAppearing subscribes again. The timer redraw lambda stays attached
    /// because it has no name to remove.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        Shell.Current.Navigating -= OnShellNavigating;
        if (BindingContext is TechTableFixtureScorecardViewModel vm)
            vm.BreakTimerRequested -= OnBreakTimerRequested;
    }

    /// <summary>
    /// The popup is queued onto the main thread, so the handler does not depend on which thread
    /// raised the event; if chakka 2 completes, the popup opens with 2, and a returned 3 calls
    /// EnableNextChakka(3).
    /// </summary>
    private void OnBreakTimerRequested(object? sender, int completedChakkaNumber)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var popup = new BreakTimerPopup(completedChakkaNumber);
            var result = await this.ShowPopupAsync(popup);

            // A dismissal or any result that is not an int leaves the view model unchanged.
            if (result is int selectedChakka && BindingContext is TechTableFixtureScorecardViewModel vm)
                vm.EnableNextChakka(selectedChakka);
        });
    }

    /// <summary>
    /// The value is converted with ToString and then parsed, so a boxed int and the string "42"
    /// both give 42; a missing key, a null value or non-numeric text leaves FixtureId as it was.
    /// </summary>
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("fixtureId", out var raw) &&
            int.TryParse(raw?.ToString(), out var fixtureId) &&
            BindingContext is TechTableFixtureScorecardViewModel vm)
        {
            vm.FixtureId = fixtureId;
        }
    }

    /// <summary>
    /// Each start handler asks first; choosing Cancel returns before the view model is touched, and
    /// the chakka number goes to the command as a string.
    /// </summary>
    private async void OnStartChakka1Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        if (!await _alertService.ConfirmAsync(
                "Start Chakka 1",
                "Are you sure you want to start the Chakka 1 timer?",
                "Yes, Start", "Cancel")) return;

        await vm.StartChakkaCommand.ExecuteAsync("1");
    }

    /// <summary>
    /// Same flow as chakka 1, passing "2".
    /// </summary>
    private async void OnStartChakka2Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        if (!await _alertService.ConfirmAsync(
                "Start Chakka 2",
                "Are you sure you want to start the Chakka 2 timer?",
                "Yes, Start", "Cancel")) return;

        await vm.StartChakkaCommand.ExecuteAsync("2");
    }

    /// <summary>
    /// Same flow, passing "3".
    /// </summary>
    private async void OnStartChakka3Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        if (!await _alertService.ConfirmAsync(
                "Start Chakka 3",
                "Are you sure you want to start the Chakka 3 timer?",
                "Yes, Start", "Cancel")) return;

        await vm.StartChakkaCommand.ExecuteAsync("3");
    }

    /// <summary>
    /// Same flow, passing "4".
    /// </summary>
    private async void OnStartChakka4Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        if (!await _alertService.ConfirmAsync(
                "Start Chakka 4",
                "Are you sure you want to start the Chakka 4 timer?",
                "Yes, Start", "Cancel")) return;

        await vm.StartChakkaCommand.ExecuteAsync("4");
    }

    /// <summary>
    /// The prompt names chakka 1, but the command receives a null parameter, so which timer is
    /// reset is decided by the view model's own state.
    /// </summary>
    private async void OnResetChakka1Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (!await _alertService.ConfirmAsync(
                "Reset Timer",
                "Reset the Chakka 1 timer back to the full duration?",
                "Yes, Reset", "Cancel")) return;
        vm.ResetChakkaTimerCommand.Execute(null);
    }

    /// <summary>
    /// Same confirmation and null-parameter reset as chakka 1.
    /// </summary>
    private async void OnResetChakka2Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (!await _alertService.ConfirmAsync(
                "Reset Timer",
                "Reset the Chakka 2 timer back to the full duration?",
                "Yes, Reset", "Cancel")) return;
        vm.ResetChakkaTimerCommand.Execute(null);
    }

    /// <summary>
    /// Same confirmation and null-parameter reset as chakka 1.
    /// </summary>
    private async void OnResetChakka3Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (!await _alertService.ConfirmAsync(
                "Reset Timer",
                "Reset the Chakka 3 timer back to the full duration?",
                "Yes, Reset", "Cancel")) return;
        vm.ResetChakkaTimerCommand.Execute(null);
    }

    /// <summary>
    /// Same confirmation and null-parameter reset as chakka 1.
    /// </summary>
    private async void OnResetChakka4Clicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (!await _alertService.ConfirmAsync(
                "Reset Timer",
                "Reset the Chakka 4 timer back to the full duration?",
                "Yes, Reset", "Cancel")) return;
        vm.ResetChakkaTimerCommand.Execute(null);
    }

    /// <summary>
    /// The popup receives the home squad, the current elapsed chakka time and the goal-type and
    /// official lists; any result that is not a GoalEventEntry, such as a dismissal, ends the
    /// handler without scoring.
    /// </summary>
    private async void OnIncrementHomeClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (await this.ShowPopupAsync(new GoalEventPopup(vm.HomeMembers, "Home Goal", vm.ChakkaElapsed, vm.GoalTypes, vm.Officials)) is not GoalEventEntry entry) return;
        await vm.ApplyGoalEventAsync(entry, isHome: true, isIncrement: true);
    }

    /// <summary>
    /// Mirrors the home goal, using the away squad and isHome false.
    /// </summary>
    private async void OnIncrementAwayClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (await this.ShowPopupAsync(new GoalEventPopup(vm.AwayMembers, "Away Goal", vm.ChakkaElapsed, vm.GoalTypes, vm.Officials)) is not GoalEventEntry entry) return;
        await vm.ApplyGoalEventAsync(entry, isHome: false, isIncrement: true);
    }

    /// <summary>
    /// The card colour is fixed by the button, not picked in the popup; the popup supplies umpire
    /// names and offences, and ApplyCardEvent runs synchronously once an entry comes back.
    /// </summary>
    private async void OnYellowCardHomeClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (await this.ShowPopupAsync(new CardEventPopup(vm.HomeMembers, "Home — Yellow Card", CardColour.Yellow, vm.UmpireNames, vm.CardOffences)) is not CardEventEntry entry) return;
        vm.ApplyCardEvent(entry, isHome: true);
    }

    /// <summary>
    /// Same as the yellow card, with green fixed as the colour.
    /// </summary>
    private async void OnGreenCardHomeClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (await this.ShowPopupAsync(new CardEventPopup(vm.HomeMembers, "Home — Green Card", CardColour.Green, vm.UmpireNames, vm.CardOffences)) is not CardEventEntry entry) return;
        vm.ApplyCardEvent(entry, isHome: true);
    }

    /// <summary>
    /// Same as the yellow card, with red fixed as the colour.
    /// </summary>
    private async void OnRedCardHomeClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (await this.ShowPopupAsync(new CardEventPopup(vm.HomeMembers, "Home — Red Card", CardColour.Red, vm.UmpireNames, vm.CardOffences)) is not CardEventEntry entry) return;
        vm.ApplyCardEvent(entry, isHome: true);
    }

    /// <summary>
    /// Away card handlers repeat the home ones with the away squad and isHome false.
    /// </summary>
    private async void OnYellowCardAwayClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (await this.ShowPopupAsync(new CardEventPopup(vm.AwayMembers, "Away — Yellow Card", CardColour.Yellow, vm.UmpireNames, vm.CardOffences)) is not CardEventEntry entry) return;
        vm.ApplyCardEvent(entry, isHome: false);
    }

    private async void OnGreenCardAwayClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (await this.ShowPopupAsync(new CardEventPopup(vm.AwayMembers, "Away — Green Card", CardColour.Green, vm.UmpireNames, vm.CardOffences)) is not CardEventEntry entry) return;
        vm.ApplyCardEvent(entry, isHome: false);
    }

    private async void OnRedCardAwayClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        if (await this.ShowPopupAsync(new CardEventPopup(vm.AwayMembers, "Away — Red Card", CardColour.Red, vm.UmpireNames, vm.CardOffences)) is not CardEventEntry entry) return;
        vm.ApplyCardEvent(entry, isHome: false);
    }

    /// <summary>
    /// The alternative label lists whichever of coach and manager have names: coach X with a blank
    /// manager gives "Either: X", both give "Either: X or Y", and neither gives null.
    /// </summary>
    private async void OnHomeCoachSignOffClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        var altNames = new[] { vm.HomeCoachFullname, vm.HomeManagerFullname }
            .Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
        var altLabel = altNames.Count > 0 ? "Either: " + string.Join(" or ", altNames) : null;
        // The OTP check is passed as a delegate, so the popup verifies the code through the view
        // model before returning a result.
        var popup = new SignOffPopup(vm.HomeCoachSignOff.Role, altLabel, vm.VerifyHomeCoachOtpAsync);
        if (await this.ShowPopupAsync(popup) is not SignOffResult result) return;
        await vm.ApplySignOff(vm.HomeCoachSignOff, result);
        // The success notice appears only after ApplySignOff has completed, and uses the name that
        // came back from the popup.
        await _alertService.ShowAsync("Sign Off Successful", $"{result.Name} signed off", "OK");
    }

    /// <summary>
    /// Mirrors the home sign-off, using the away coach, manager and OTP check.
    /// </summary>
    private async void OnAwayCoachSignOffClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        var altNames = new[] { vm.AwayCoachFullname, vm.AwayManagerFullname }
            .Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
        var altLabel = altNames.Count > 0 ? "Either: " + string.Join(" or ", altNames) : null;
        var popup = new SignOffPopup(vm.AwayCoachSignOff.Role, altLabel, vm.VerifyAwayCoachOtpAsync);
        if (await this.ShowPopupAsync(popup) is not SignOffResult result) return;
        await vm.ApplySignOff(vm.AwayCoachSignOff, result);
        await _alertService.ShowAsync("Sign Off Successful", $"{result.Name} signed off", "OK");
    }

    /// <summary>
    /// Umpire 1 shows the home umpire display text as its alternative label, or no label when that
    /// text is blank.
    /// </summary>
    private async void OnUmpire1SignOffClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        var altLabel = !string.IsNullOrWhiteSpace(vm.HomeUmpireDisplay) ? vm.HomeUmpireDisplay : null;
        if (await this.ShowPopupAsync(new SignOffPopup(vm.Umpire1SignOff.Role, altLabel, vm.VerifyUmpire1OtpAsync)) is not SignOffResult result) return;
        await vm.ApplySignOff(vm.Umpire1SignOff, result);
        await _alertService.ShowAsync("Sign Off Successful", $"{result.Name} signed off", "OK");
    }

    /// <summary>
    /// Umpire 2 uses the away umpire display in the same way.
    /// </summary>
    private async void OnUmpire2SignOffClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        var altLabel = !string.IsNullOrWhiteSpace(vm.AwayUmpireDisplay) ? vm.AwayUmpireDisplay : null;
        if (await this.ShowPopupAsync(new SignOffPopup(vm.Umpire2SignOff.Role, altLabel, vm.VerifyUmpire2OtpAsync)) is not SignOffResult result) return;
        await vm.ApplySignOff(vm.Umpire2SignOff, result);
        await _alertService.ShowAsync("Sign Off Successful", $"{result.Name} signed off", "OK");
    }

    /// <summary>
    /// The prompt appears only while the clock runs, and its answer becomes stopClock: "Yes —
    /// Pause" gives true, while a stopped clock gives false without asking.
    /// </summary>
    private async void OnAddPenaltyCornerHomeClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        bool wasRunning = false;
        if (vm.IsChakkaTimerRunning)
            wasRunning = await _alertService.ConfirmAsync(
                "Penalty Corner", 
                "Pause the clock?", 
                "Yes — Pause", 
                "No — Keep Running");
        vm.AddPenaltyCorner(isHome: true, stopClock: wasRunning);
    }

    /// <summary>
    /// Mirrors the home penalty corner with isHome false.
    /// </summary>
    private async void OnAddPenaltyCornerAwayClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;
        bool wasRunning = false;
        if (vm.IsChakkaTimerRunning)
            wasRunning = await _alertService.ConfirmAsync(
                "Penalty Corner", 
                "Pause the clock?", 
                "Yes — Pause", 
                "No — Keep Running");
        vm.AddPenaltyCorner(isHome: false, stopClock: wasRunning);
    }

    /// <summary>
    /// A penalty stroke always stops the clock, and the stroke is recorded before any goal is
    /// applied.
    /// </summary>
    private async void OnAddPenaltyStrokeHomeClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        var popup = new PenaltyStrokeEventPopup(vm.HomeMembers, "Penalty Stroke — Home", vm.UmpireNames);
        if (await this.ShowPopupAsync(popup) is not PenaltyStrokeEntry entry) return;

        vm.AddPenaltyStroke(isHome: true, stopClock: true, member: entry.Member, officialAwarded: entry.OfficialAwarded, remark: entry.Remark);

        // When the popup reports a goal, the goal type is looked up case-insensitively as "Penalty
        // Stroke"; if it is not found, id 0 and that literal name are used, and the time is read
        // from ChakkaTimeRemaining at this point.
        if (entry.GoalScored)
        {
            var pgType = vm.GoalTypes.FirstOrDefault(g => g.GoalType.Equals("Penalty Stroke", StringComparison.OrdinalIgnoreCase));
            var goalEntry = new GoalEventEntry
            {
                Member = entry.Member, 
                GoalTypeId = pgType?.GoalTypeId ?? 0, 
                GoalType = pgType?.GoalType ?? "Penalty Stroke",
                GoalTime = vm.ChakkaTimeRemaining,
                Remark = entry.Remark
            };
            await vm.ApplyGoalEventAsync(goalEntry, isHome: true, isIncrement: true);
        }
    }

    /// <summary>
    /// Mirrors the home penalty stroke with the away squad and isHome false.
    /// </summary>
    private async void OnAddPenaltyStrokeAwayClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        var popup = new PenaltyStrokeEventPopup(vm.AwayMembers, "Penalty Stroke — Away", vm.UmpireNames);
        if (await this.ShowPopupAsync(popup) is not PenaltyStrokeEntry entry) return;

        vm.AddPenaltyStroke(isHome: false, stopClock: true, member: entry.Member, officialAwarded: entry.OfficialAwarded, remark: entry.Remark);

        if (entry.GoalScored)
        {
            var pgType = vm.GoalTypes.FirstOrDefault(g => g.GoalType.Equals("Penalty Stroke", StringComparison.OrdinalIgnoreCase));
            var goalEntry = new GoalEventEntry
            {
                Member = entry.Member,
                GoalTypeId = pgType?.GoalTypeId ?? 0,
                GoalType = pgType?.GoalType ?? "Penalty Stroke",
                GoalTime = vm.ChakkaTimeRemaining,
                Remark = entry.Remark
            };
            await vm.ApplyGoalEventAsync(goalEntry, isHome: false, isIncrement: true);
        }
    }

    /// <summary>
    /// The goal to delete arrives as the tapped button's CommandParameter; if the sender is not a
    /// Button or the parameter is not a GoalEventEntry, nothing happens.
    /// </summary>
    private async void OnDeleteHomeGoalClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        if (sender is Button button && button.CommandParameter is GoalEventEntry entry)
        {
            // Deletion goes to the view model only after the user confirms; Cancel leaves the goal
            // list untouched.
            if (await _alertService.ConfirmAsync(
                "Delete Goal",
                $"Delete goal for {entry.PlayerDisplayName}?",
                "Delete",
                "Cancel"))
            {
                await vm.DeleteGoalEventAsync(entry);
            }
        }
    }
}
