/*
 * Lets the user pick up to two umpires from the current-season members by typing part of a name
 * and tapping a match in a filtered suggestion list. Each umpire slot keeps a member id. Only a
 * tapped suggestion or a preset id found in the constructor sets it, and any later typing clears
 * it. A per-slot flag stops the code's own writes to the entry text from clearing the id. Save
 * closes with the two nullable ids unless both are set and equal, and Cancel closes with null.
 */
using CommunityToolkit.Maui.Views;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Pages.TechTableAdmin;

public partial class AssignOfficialsPopup : Popup
{
    private readonly List<SqliteAllCurrentSeasonMember> _members;

    public int? Umpire1MemberId { get; private set; }
    public int? Umpire2MemberId { get; private set; }

    public AssignOfficialsPopup(
        IReadOnlyList<SqliteAllCurrentSeasonMember> members,
        int? currentUmpire1Id,
        int? currentUmpire2Id)
    {
        InitializeComponent();

        Size = new Microsoft.Maui.Graphics.Size(326, 480);

        // Sorting once here keeps every suggestion list in alphabetical order, because filtering
        // preserves this order.
        _members = members.OrderBy(m => m.FullName).ToList();

        // A preset id that has no matching member leaves that slot null and its entry empty.
        if (currentUmpire1Id.HasValue)
        {
            var match = _members.FirstOrDefault(m => m.MemberId == currentUmpire1Id.Value);
            if (match != null)
            {
                Umpire1MemberId = match.MemberId;
                // The flag makes the TextChanged handler return early, so it does not null the id
                // just assigned on the line above.
                _suppressUmpire1TextChanged = true;
                Umpire1Entry.Text = match.FullName;
                _suppressUmpire1TextChanged = false;
            }
        }

        if (currentUmpire2Id.HasValue)
        {
            var match = _members.FirstOrDefault(m => m.MemberId == currentUmpire2Id.Value);
            if (match != null)
            {
                Umpire2MemberId = match.MemberId;
                _suppressUmpire2TextChanged = true;
                Umpire2Entry.Text = match.FullName;
                _suppressUmpire2TextChanged = false;
            }
        }
    }

    private bool _suppressUmpire1TextChanged;
    private bool _suppressUmpire2TextChanged;

    // ── Umpire 1 ──────────────────────────────────────────────

    private void OnUmpire1TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_suppressUmpire1TextChanged) return;

        // Any typed change drops the earlier pick, so a name typed in full but never tapped still
        // saves as null.
        Umpire1MemberId = null;

        var text = e.NewTextValue;
        if (string.IsNullOrWhiteSpace(text))
        {
            Umpire1Suggestions.IsVisible = false;
            return;
        }

        // This is a case-insensitive substring match, so typing "son" matches both "Jason Lee" and
        // "Ann Sonders".
        var results = _members
            .Where(m => m.FullName.Contains(text, StringComparison.OrdinalIgnoreCase))
            .ToList();

        Umpire1Suggestions.ItemsSource = results;
        Umpire1Suggestions.IsVisible = results.Count > 0;
    }

    private void OnUmpire1Selected(object sender, SelectionChangedEventArgs e)
    {
        // Clearing SelectedItem at the end of this method raises SelectionChanged again with an
        // empty selection, and this guard skips that call.
        if (e.CurrentSelection.FirstOrDefault() is not SqliteAllCurrentSeasonMember selected)
            return;

        Umpire1MemberId = selected.MemberId;
        _suppressUmpire1TextChanged = true;
        Umpire1Entry.Text = selected.FullName;
        _suppressUmpire1TextChanged = false;

        Umpire1Suggestions.IsVisible = false;
        // Resetting the selection lets the same member be tapped again after the text is edited.
        Umpire1Suggestions.SelectedItem = null;
    }

    // ── Umpire 2 ──────────────────────────────────────────────

    private void OnUmpire2TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_suppressUmpire2TextChanged) return;

        // The same rules as umpire 1 apply here.
        Umpire2MemberId = null;

        var text = e.NewTextValue;
        if (string.IsNullOrWhiteSpace(text))
        {
            Umpire2Suggestions.IsVisible = false;
            return;
        }

        var results = _members
            .Where(m => m.FullName.Contains(text, StringComparison.OrdinalIgnoreCase))
            .ToList();

        Umpire2Suggestions.ItemsSource = results;
        Umpire2Suggestions.IsVisible = results.Count > 0;
    }

    private void OnUmpire2Selected(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is not SqliteAllCurrentSeasonMember selected)
            return;

        Umpire2MemberId = selected.MemberId;
        _suppressUmpire2TextChanged = true;
        Umpire2Entry.Text = selected.FullName;
        _suppressUmpire2TextChanged = false;

        Umpire2Suggestions.IsVisible = false;
        Umpire2Suggestions.SelectedItem = null;
    }

    // ── Save / Cancel ─────────────────────────────────────────

    private void OnCancelClicked(object sender, EventArgs e)
    {
        Close(null);
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        // Only two equal non-null ids are rejected, so one or both slots may be left empty.
        if (Umpire1MemberId.HasValue &&
            Umpire2MemberId.HasValue &&
            Umpire1MemberId.Value == Umpire2MemberId.Value)
        {
            await Application.Current.Windows[0].Page!.DisplayAlert(
                "Invalid Selection",
                "Umpire 1 and Umpire 2 cannot be the same person.",
                "OK");
            return;
        }

        // The caller receives an (int?, int?) tuple here, while Cancel returns null, so the caller
        // can tell a save with no picks from a cancel.
        Close((Umpire1MemberId, Umpire2MemberId));
    }
}
