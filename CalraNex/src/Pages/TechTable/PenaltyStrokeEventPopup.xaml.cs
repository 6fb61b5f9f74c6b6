/*
 * Shows a fixed-size modal popup that collects a penalty stroke's details and returns them as a
 * PenaltyStrokeEntry on confirm, or null on cancel. The constructor stores members sorted by
 * display name and builds the picker labels from that same list, so a picker index maps straight
 * back to a member.
 */
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Models;
using CommunityToolkit.Maui.Views;

namespace CalraNex.Pages.TechTable;

/// <summary>
/// Modal popup for adding a penalty stroke event - collects Member, Official awarded, Remark, and Goal Scored.
/// </summary>
public partial class PenaltyStrokeEventPopup : Popup
{
    private readonly IReadOnlyList<SqliteFixtureMember> _sortedMembers;

    public PenaltyStrokeEventPopup(
        IReadOnlyList<SqliteFixtureMember> members,
        string title,
        IReadOnlyList<string> umpireNames)
    {
        InitializeComponent();

        Size = new Size(300, 355);

        TitleLabel.Text = title;

        // A blank full name falls back to "Name Surname", trimmed, so a member with only Name
        // "Ana" sorts as "Ana".
        _sortedMembers = members
            .OrderBy(m => string.IsNullOrWhiteSpace(m.MemberFullname) ? $"{m.Name} {m.Surname}".Trim() : m.MemberFullname)
            .ToList();

        MemberPicker.ItemsSource = _sortedMembers
            .Select(m =>
            {
                var name = string.IsNullOrWhiteSpace(m.MemberFullname) ? $"{m.Name} {m.Surname}".Trim() : m.MemberFullname;
                return !string.IsNullOrWhiteSpace(m.PlayerNumber) ? $"{name} (#{m.PlayerNumber})" : name;
            })
            .ToList();

        OfficialAwardedPicker.ItemsSource = umpireNames.ToList();
    }

    private void OnCancelClicked(object sender, EventArgs e)
    {
        // Cancel closes with a null result.
        Close(null!);
    }

    private void OnConfirmClicked(object sender, EventArgs e)
    {
        // SelectedIndex is -1 when nothing is picked, which gives a null member.
        var member = MemberPicker.SelectedIndex >= 0 ? _sortedMembers[MemberPicker.SelectedIndex] : null;
        // The cast holds because the constructor assigned a List built by ToList.
        var official = OfficialAwardedPicker.SelectedIndex >= 0
            ? ((List<string>)OfficialAwardedPicker.ItemsSource)[OfficialAwardedPicker.SelectedIndex]
            : string.Empty;

        Close(new PenaltyStrokeEntry
        {
            Member = member,
            OfficialAwarded = official,
            Remark = RemarkEntry.Text?.Trim() ?? string.Empty,
            GoalScored = GoalScoredSwitch.IsToggled
        });
    }
}
