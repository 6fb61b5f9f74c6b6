/*
 * A popup collects a card event by having the user pick a member, an offence, a minute and an
 * official. On confirm it returns a CardEventEntry through Close, and cancel returns null. Each
 * picker shows a list whose positions match a backing list, so a selected index is read straight
 * back into the underlying object.
 */
namespace CalraNex.Pages.TechTable;

using CalraNex.Models;
using WelvaDor.Data.Models.Sqlite;
using CommunityToolkit.Maui.Views;

public partial class CardEventPopup : Popup
{
	/// <summary>
	/// The minutes 1 to 60 as strings, so index 0 maps to "1" and index 59 to "60".
	/// </summary>
	private static readonly List<string> MinuteOptions = Enumerable.Range(1, 60).Select(m => m.ToString()).ToList();

	/// <summary>
	/// Sorted by the same name that the picker displays, so MemberPicker indices line up with this
	/// list.
	/// </summary>
	private readonly IReadOnlyList<SqliteFixtureMember>  _sortedMembers;
	private readonly IReadOnlyList<SqliteCardOffence>    _cardOffences;
	private readonly IReadOnlyList<string>               _umpireNames;
	private readonly CardColour                          _colour;
	/// <summary>
	/// This is looked up by name and may be null, in which case no offence can be chosen.
	/// </summary>
	private          Picker?                             _offencePicker;

	public CardEventPopup(IReadOnlyList<SqliteFixtureMember> members, string title, CardColour colour, IReadOnlyList<string> umpireNames, IReadOnlyList<SqliteCardOffence> cardOffences)
	{
		InitializeComponent();

		_cardOffences = cardOffences;
		_umpireNames  = umpireNames;
		_colour       = colour;

		Size            = new Size(300, 380);
		TitleLabel.Text = title;
		TitleLabel.TextColor = colour == CardColour.Yellow ? Color.FromArgb("#EAB308")
		                     : colour == CardColour.Red    ? Color.FromArgb("#DC2626")
		                     : colour == CardColour.Green  ? Color.FromArgb("#16A34A")
		                     : Colors.White;

		_sortedMembers = members
			.OrderBy(m => string.IsNullOrWhiteSpace(m.MemberFullname)
			              ? (m.Name + " " + m.Surname).Trim()
			              : m.MemberFullname)
			.ToList();

		// The label uses the full name, or "Name Surname" trimmed if the full name is blank, plus
		// " (#7)" when PlayerNumber is "7".
		MemberPicker.ItemsSource = _sortedMembers
			.Select(m => (string.IsNullOrWhiteSpace(m.MemberFullname)
			              ? (m.Name + " " + m.Surname).Trim()
			              : m.MemberFullname)
			           + (string.IsNullOrWhiteSpace(m.PlayerNumber)
			              ? string.Empty
			              : $" (#{m.PlayerNumber})"))
			.ToList();

		_offencePicker = this.FindByName<Picker>("OffencePicker");
		if (_offencePicker is not null)
			_offencePicker.ItemsSource = _cardOffences.Select(o => o.CardOffence).ToList();

		CardTimePicker.ItemsSource = MinuteOptions;
		OfficialPicker.ItemsSource = _umpireNames.ToList();
		// With exactly one umpire, that umpire is preselected.
		if (_umpireNames.Count == 1)
			OfficialPicker.SelectedIndex = 0;
	}

	private void OnCancelClicked(object sender, EventArgs e) => Close(null);

	private void OnConfirmClicked(object sender, EventArgs e)
	{
		var member    = MemberPicker.SelectedIndex >= 0 ? _sortedMembers[MemberPicker.SelectedIndex] : null;
		// A null picker makes the lifted comparison false, so the entry gets CardOffenceId 0 and
		// an empty Description.
		var description = _offencePicker?.SelectedIndex >= 0
			? _cardOffences[_offencePicker.SelectedIndex]
			: null;
		// An unselected minute or official becomes an empty string rather than null.
		var cardTime  = CardTimePicker.SelectedIndex  >= 0 ? MinuteOptions[CardTimePicker.SelectedIndex]  : string.Empty;
		var official  = OfficialPicker.SelectedIndex  >= 0 ? _umpireNames[OfficialPicker.SelectedIndex] : string.Empty;

		Close(new CardEventEntry
		{
			Colour       = _colour,
			Member       = member,
			CardOffenceId = description?.CardOffenceId ?? 0,
			Description  = description?.CardOffence ?? string.Empty,
			CardTime     = cardTime,
			Official     = official
		});
	}
}
