/*
 * Edits each member's league and player number through an injected page model, which becomes the
 * binding context and is initialized whenever the page appears. Each row's picker or entry handler
 * reads the member from the control's own binding context and forwards the new value to the model;
 * controls without one are only logged.
 */
using System;
using CalraNex.PageModels;
using Microsoft.Maui.Controls;

namespace CalraNex.Pages.FederationAdmin;

public partial class FederationAdminMemberLeaguePage : ContentPage
{
    private readonly FederationAdminMemberLeaguePageModel _viewModel;

    public FederationAdminMemberLeaguePage(FederationAdminMemberLeaguePageModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    /// <summary>
    /// Runs on every appearance, not only the first, so returning to the page initializes the model
    /// again.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await _viewModel.InitializeAsync();
    }

    private async void OnLeaguePickerSelectedIndexChanged(object sender, EventArgs e)
    {
        System.Console.WriteLine($"🎯 [OnLeaguePickerSelectedIndexChanged] Event fired");

        if (sender is Picker picker && picker.BindingContext is MemberLeagueItem member)
        {
            // Null when the picker has no selection or holds another item type; null is still
            // forwarded.
            var selectedLeague = picker.SelectedItem as LeagueSelectionItem;
            System.Console.WriteLine($"   Picker: Valid, Member: {member.MemberFullName}, SelectedLeague: {selectedLeague?.LeagueName ?? "NULL"}");

            await _viewModel.OnLeagueChangedAsync(member, selectedLeague);
        }
        else
        {
            System.Console.WriteLine($"   ❌ Invalid sender or BindingContext");
            System.Console.WriteLine($"      Sender is Picker: {sender is Picker}");
            System.Console.WriteLine($"      BindingContext is MemberLeagueItem: {(sender as Picker)?.BindingContext is MemberLeagueItem}");
        }
    }
    private async void OnPlayerNumberUnfocused(object sender, FocusEventArgs e)
    {
        Console.WriteLine($"🎯 [OnPlayerNumberUnfocused] Event fired");

        // Fires on focus loss rather than per keystroke; the raw text, possibly null, is passed
        // unparsed.
        if (e.VisualElement is Entry entry && entry.BindingContext is MemberLeagueItem member)
        {
            Console.WriteLine($"   Entry: Valid, Member: {member.MemberFullName}, Text: {entry.Text ?? "NULL"}");
            await _viewModel.OnPlayerNumberChangedAsync(member, entry.Text);
        }
        else
        {
            Console.WriteLine($"   ❌ Invalid sender or BindingContext");
            Console.WriteLine($"      VisualElement is Entry: {e.VisualElement is Entry}");
            Console.WriteLine($"      BindingContext is MemberLeagueItem: {(e.VisualElement as Entry)?.BindingContext is MemberLeagueItem}");
        }
    }
}
