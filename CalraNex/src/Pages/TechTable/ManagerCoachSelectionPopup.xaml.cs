/*
 * Lets the user pick a role, Manager or Coach, and a league member, then closes the popup with a
 * ManagerCoachSelectionResult, or with null when cancelled or incomplete.
 */
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Models;
using CommunityToolkit.Maui.Views;

namespace CalraNex.Pages.TechTable;

public partial class ManagerCoachSelectionPopup : Popup
{
    private readonly IReadOnlyList<SqliteAffiliateLeagueMember> _members;

    public ManagerCoachSelectionPopup(IReadOnlyList<SqliteAffiliateLeagueMember> members, string title)
    {
        InitializeComponent();
        // Sorted once by display name so that the picker's positions line up with this list;
        // OnSaveClicked relies on that index match.
        _members = members.OrderBy(m => string.IsNullOrWhiteSpace(m.MemberFullname) ? m.FullName : m.MemberFullname).ToList();

        TitleLabel.Text = title;
        RolePicker.ItemsSource = new[] { "Manager", "Coach" };
        MemberPicker.ItemsSource = _members.Select(m => string.IsNullOrWhiteSpace(m.MemberFullname) ? m.FullName : m.MemberFullname).ToList();
    }

    private void OnCancelClicked(object? sender, EventArgs e)
    {
        Close(null);
    }

    private void OnSaveClicked(object? sender, EventArgs e)
    {
        // If either choice is missing, the popup returns null, the same as Cancel.
        if (RolePicker.SelectedIndex < 0 || MemberPicker.SelectedIndex < 0)
        {
            Close(null);
            return;
        }

        var role = RolePicker.SelectedItem?.ToString() ?? string.Empty;
        var member = _members[MemberPicker.SelectedIndex];

        Close(new ManagerCoachSelectionResult
        {
            Role = role,
            MemberV1Id = member.MemberId ?? 0,
            MemberFullname = string.IsNullOrWhiteSpace(member.MemberFullname) ? member.FullName : member.MemberFullname
        });
    }
}
