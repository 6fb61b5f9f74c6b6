/*
 * Confirms and forwards the scorecard page's delete, sign-off and walkover actions to the page's
 * view model. Each handler first checks that the BindingContext is a
 * TechTableFixtureScorecardViewModel. Delete handlers then take the entry from the tapped button's
 * CommandParameter, ask for confirmation through _alertService, and only on acceptance call the
 * matching view model delete method. Sign-off shows a popup and applies its result. The walkover
 * buttons record the chosen winner index, which the declare handler later reads to word its
 * prompt.
 */
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Helpers;
using CalraNex.Models;
using CalraNex.ViewModels.TechTable;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using System;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
{
    // ═════════════════════════════════════════════════════════
    // Goal Event Delete Handlers
    // ═════════════════════════════════════════════════════════

    async void OnDeleteAwayGoalClicked(object sender, EventArgs e)
    {
        // If the page is bound to anything else, or to nothing, the click does nothing at all.
        if (BindingContext is not TechTableFixtureScorecardViewModel vm)
            return;

        // This property pattern matches only a Button whose CommandParameter is a GoalEventEntry,
        // so any other sender or parameter type skips the prompt entirely.
        if (sender is Button { CommandParameter: GoalEventEntry entry })
        {
            bool confirmed = await _alertService.ConfirmAsync(
                "Delete Goal",
                $"Delete goal for {entry.PlayerDisplayName}?",
                "Delete",
                "Cancel");

            // ConfirmAsync returns false when "Cancel" is chosen, and the goal is kept.
            if (confirmed)
                await vm.DeleteGoalEventAsync(entry);
        }
    }

    async void OnDeleteHomeCardClicked(object sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm)
            return;

        // Home and away card buttons both call the same DeleteCardEventAsync with only the entry,
        // and no side is passed.
        if (sender is Button { CommandParameter: CardEventEntry entry })
        {
            bool confirmed = await _alertService.ConfirmAsync(
                "Delete Card",
                $"Delete {entry.ColourName} card for {entry.PlayerDisplayName}?",
                "Delete",
                "Cancel");

            if (confirmed)
                await vm.DeleteCardEventAsync(entry);
        }
    }

    async void OnDeleteAwayCardClicked(object sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm)
            return;

        if (sender is Button { CommandParameter: CardEventEntry entry })
        {
            bool confirmed = await _alertService.ConfirmAsync(
                "Delete Card",
                $"Delete {entry.ColourName} card for {entry.PlayerDisplayName}?",
                "Delete",
                "Cancel");

            if (confirmed)
                await vm.DeleteCardEventAsync(entry);
        }
    }

    // =========================================================================
    // SIGN-OFF HANDLERS
    // =========================================================================

    async void OnTechTableSignOffClicked(object? sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        // The popup gets the tech table role and name, and the view model's OTP check passed as a
        // delegate for it to call.
        var result = await this.ShowPopupAsync<SignOffPopup>(new SignOffPopup(
            vm.TechTableSignOff.Role,
            vm.TechTablePersonName,
            vm.VerifyTechTableOtpAsync));

        // A dismissed popup, or a result that is not a SignOffResult, returns here and applies
        // nothing.
        if (result is not SignOffResult signOffResult) return;

        // The sign-off is awaited before the success alert, so the alert only appears after
        // ApplySignOff completes without throwing.
        await vm.ApplySignOff(vm.TechTableSignOff, signOffResult);
        await _alertService.ShowAsync("Sign Off Successful", $"{signOffResult.Name} signed off", "OK");
    }

    async void OnDeclareWalkOverClicked(object sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        // Index 0 names the home side and any other value the away side. A null fixture or name
        // falls back to a literal, so index 1 with a null AwayAffiliateName shows "Away".
        var winnerSide = vm.WalkOverWinnerIndex == 0
            ? vm.Fixture?.HomeAffiliateName ?? "Home"
            : vm.Fixture?.AwayAffiliateName ?? "Away";

        bool confirmed = await _alertService.ConfirmAsync(
            "Declare WalkOver",
            $"Declare a WalkOver and award the points to \"{winnerSide}\"?\n\n" +
            $"At least 1 umpire, 1 team official, and the tech table must still sign off.",
            "Yes, Declare", "Cancel");

        // The command runs with a null parameter, and only after the user confirms.
        if (confirmed)
            await vm.DeclareWalkOverCommand.ExecuteAsync(null);
    }

    void OnWalkOverHomeTeamClicked(object sender, EventArgs e)
    {
        // This and the next handler only set WalkOverWinnerIndex (0 home, 1 away) and save
        // nothing; OnDeclareWalkOverClicked reads the index later.
        if (BindingContext is TechTableFixtureScorecardViewModel vm)
            vm.WalkOverWinnerIndex = 0;
    }

    void OnWalkOverAwayTeamClicked(object sender, EventArgs e)
    {
        if (BindingContext is TechTableFixtureScorecardViewModel vm)
            vm.WalkOverWinnerIndex = 1;
    }

    async void OnCancelWalkOverClicked(object sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm) return;

        bool confirmed = await _alertService.ConfirmAsync(
            "Cancel WalkOver",
            "Remove the walkover declaration and return to normal scoring?",
            "Yes, Cancel WalkOver", "Keep WalkOver");

        // Choosing "Keep WalkOver" returns false and leaves the declaration in place.
        if (confirmed)
            await vm.CancelWalkOverCommand.ExecuteAsync(null);
    }

    async void OnDeleteHomePenaltyStrokeClicked(object sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm)
            return;

        if (sender is Button { CommandParameter: PenaltyStrokeEntry entry })
        {
            bool confirmed = await _alertService.ConfirmAsync(
                "Delete Penalty Stroke",
                $"Delete penalty stroke for {entry.PlayerDisplayName}?",
                "Delete",
                "Cancel");

            // Penalty strokes from either side go to the same DeletePenaltyStrokeAsync.
            if (confirmed)
                await vm.DeletePenaltyStrokeAsync(entry);
        }
    }

    async void OnDeleteAwayPenaltyStrokeClicked(object sender, EventArgs e)
    {
        if (BindingContext is not TechTableFixtureScorecardViewModel vm)
            return;

        if (sender is Button { CommandParameter: PenaltyStrokeEntry entry })
        {
            bool confirmed = await _alertService.ConfirmAsync(
                "Delete Penalty Stroke",
                $"Delete penalty stroke for {entry.PlayerDisplayName}?",
                "Delete",
                "Cancel");

            if (confirmed)
                await vm.DeletePenaltyStrokeAsync(entry);
        }
    }
}
