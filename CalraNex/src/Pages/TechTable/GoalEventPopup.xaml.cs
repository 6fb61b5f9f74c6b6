/*
 * Collects one goal event in a popup: the user picks a member, a goal type, an optional awarding
 * official, a time and a remark. Confirming closes the popup with a GoalEventEntry built from
 * those choices, and cancelling closes it with null. The constructor fills each picker from its
 * list in the same order, so a picker's selected index looks up the matching item in the stored
 * list directly.
 */
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Models;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;

namespace CalraNex.Pages.TechTable;

public partial class GoalEventPopup : Popup
{
    private readonly IReadOnlyList<SqliteFixtureMember> _members;
    private readonly IReadOnlyList<SqliteGoalType> _goalTypes;
    private readonly IReadOnlyList<SqliteFederationOfficial> _officials;

    public GoalEventPopup(
        IReadOnlyList<SqliteFixtureMember> members,
        string title,
        TimeSpan fixtureStartTime,
        IReadOnlyList<SqliteGoalType> goalTypes,
        IReadOnlyList<SqliteFederationOfficial> officials)
    {
        InitializeComponent();

        _members = members;
        _goalTypes = goalTypes;
        _officials = officials;
        TitleLabel.Text = title;

        // Display text uses MemberFullname when it is not blank and otherwise joins name and
        // surname. A non-blank player number is put in front, so number 9 with "Ana Ruiz" shows
        // "#9 Ana Ruiz".
        MemberPicker.ItemsSource = members
            .Select(m =>
            {
                string name = string.IsNullOrWhiteSpace(m.MemberFullname)
                    ? (m.Name + " " + m.Surname).Trim()
                    : m.MemberFullname!;
                return string.IsNullOrWhiteSpace(m.PlayerNumber)
                    ? name
                    : "#" + m.PlayerNumber + " " + name;
            })
            .ToList();

        GoalTypePicker.ItemsSource = _goalTypes.Select(g => g.GoalType).ToList();
        // Starts on the first goal type so one is normally chosen without the user having to pick
        // it.
        GoalTypePicker.SelectedIndex = 0;

        OfficialAwardedPicker.ItemsSource = officials
            .Select(o => !string.IsNullOrWhiteSpace(o.MemberFullname)
                ? o.MemberFullname!
                : (o.MemberName + " " + o.MemberSurname).Trim())
            .ToList();

        // The goal time starts at the fixture's start time.
        GoalTimePicker.Time = fixtureStartTime;
    }

    void OnCancelClicked(object sender, EventArgs e) => Close(null);

    void OnConfirmClicked(object sender, EventArgs e)
    {
        // A member is required: without one the picker is tinted red and the popup stays open.
        if (MemberPicker.SelectedIndex < 0)
        {
            MemberPicker.BackgroundColor = Color.FromArgb("#7F1D1D");
            return;
        }

        var member    = _members[MemberPicker.SelectedIndex];
        // With no goal type selected, falls back to the first one; if the list is empty, the entry
        // gets id 0 and an empty goal type name.
        var goalType  = GoalTypePicker.SelectedIndex >= 0
                        ? _goalTypes[GoalTypePicker.SelectedIndex]
                        : _goalTypes.FirstOrDefault();
        // The awarding official is optional and stays null when none is picked.
        int? officialId = OfficialAwardedPicker.SelectedIndex >= 0
                          ? _officials[OfficialAwardedPicker.SelectedIndex].FederationOfficialId
                          : null;
        string remark = RemarkEntry.Text?.Trim() ?? string.Empty;

        Close(new GoalEventEntry
        {
            Member                  = member,
            GoalTypeId              = goalType?.GoalTypeId ?? 0,
            GoalType                = goalType?.GoalType ?? string.Empty,
            GoalTime                = GoalTimePicker.Time,
            OfficialAwardedMemberId = officialId,
            Remark                  = remark
        });
    }
}
