/*
 * A popup that builds a new fixture through a chain of choices. Picking a gender fills the league
 * list. Picking a league fills the home and away lists. Picking a home entry removes that entry
 * from the away list. Date, time, optional venue and remarks are read when Save is pressed. Save
 * checks the choices in order and closes with a SqliteFederationFixture, while Cancel closes with
 * null. The lists held in fields stay index-aligned with the picker items, so each picker's
 * selected index is read straight back into them.
 */
namespace CalraNex.Pages.TechTable;

using WelvaDor.Data.Models.Sqlite;

public partial class TechTableFixtureCreatePopup : CommunityToolkit.Maui.Views.Popup
{
    /// <summary>
    /// Compared with SqliteAffiliateLeague.GenderId; _selectedGenderId stays 0 until a gender
    /// button is pressed, and Save treats 0 as not chosen.
    /// </summary>
    private const int GenderFemale = 1;
    private const int GenderMale = 2;

    private readonly IReadOnlyList<SqliteLeague> _allLeagues;
    private readonly IReadOnlyList<SqliteAffiliateLeague> _allAffiliateLeagues;
    private readonly IReadOnlyList<SqliteFederationVenue> _allVenues;
    private readonly IReadOnlyDictionary<int, string> _leagueNames;
    private readonly IReadOnlyDictionary<int, string> _affiliateNames;

    /// <summary>
    /// 0 means no league chosen; it is set when a league is picked and reset to 0 by
    /// ApplyGenderFilter.
    /// </summary>
    private int _selectedLeagueId;
    private readonly int _calendarSeasonId;
    private int _selectedGenderId = 0;
    /// <summary>
    /// Same order as the home picker's items, so the home index maps straight into it; the away
    /// picker may have one entry removed, so its index does not.
    /// </summary>
    private List<SqliteAffiliateLeague> _filteredLeagues = new();
    private List<SqliteAffiliateLeague> _genderFilteredLeagues = new();
    /// <summary>
    /// Index-aligned with LeaguePicker items.
    /// </summary>
    private List<(int Id, string Name)> _distinctLeagues = new();
    private string _selectedLeagueName = string.Empty;

    public TechTableFixtureCreatePopup(
        IReadOnlyList<SqliteLeague> leagues,
        IReadOnlyList<SqliteAffiliateLeague> affiliateLeagues,
        IReadOnlyList<SqliteFederationVenue> venues,
        int calendarSeasonId,
        IReadOnlyDictionary<int, string> leagueNames,
        IReadOnlyDictionary<int, string> affiliateNames)
    {
        InitializeComponent();
        Size = new Microsoft.Maui.Graphics.Size(326, 660);
        _allLeagues = leagues;
        _allAffiliateLeagues = affiliateLeagues;
        _allVenues = venues;
        _calendarSeasonId = calendarSeasonId;
        _leagueNames = leagueNames;
        _affiliateNames = affiliateNames;

        FixtureDatePicker.Date = DateTime.Today;
        // The time picker starts at 15:00.
        FixtureTimePicker.Time = TimeSpan.FromHours(15);

        // Items follow _allVenues order, so Save maps the venue picker's index straight back to a
        // venue.
        VenuePicker.ItemsSource = _allVenues.Select(v => v.FederationVenueName).ToList();
    }

    private void OnGenderMaleClicked(object sender, EventArgs e) => ApplyGenderFilter(GenderMale);
    private void OnGenderFemaleClicked(object sender, EventArgs e) => ApplyGenderFilter(GenderFemale);

    /// <summary>
    /// Shows "affiliate – league" when the affiliate id has a non-empty name, else the bare league
    /// name. Save matches the away choice by this text and takes the first entry whose text is
    /// equal.
    /// </summary>
    private string DisplayText(SqliteAffiliateLeague l)
    {
        var affiliateName = _affiliateNames.GetValueOrDefault(l.AssociationFederationAffiliateId, string.Empty);
        return !string.IsNullOrEmpty(affiliateName)
            ? $"{affiliateName} – {l.AffiliateLeagueName}"
            : l.AffiliateLeagueName;
    }

    private void ApplyGenderFilter(int genderId)
    {
        _selectedGenderId = genderId;
        // Every later list is drawn from this subset, so changing gender rebuilds everything below
        // it.
        _genderFilteredLeagues = _allAffiliateLeagues.Where(l => l.GenderId == genderId).ToList();

        MaleButton.BackgroundColor = genderId == GenderMale
            ? Color.FromArgb("#1D4ED8")
            : Color.FromArgb("#1E3A5F");
        MaleButton.TextColor = genderId == GenderMale
            ? Colors.White
            : Color.FromArgb("#B0B0B0");

        FemaleButton.BackgroundColor = genderId == GenderFemale
            ? Color.FromArgb("#1D4ED8")
            : Color.FromArgb("#1E3A5F");
        FemaleButton.TextColor = genderId == GenderFemale
            ? Colors.White
            : Color.FromArgb("#B0B0B0");

        // One entry per LeagueId, with the name looked up in _leagueNames (empty if absent),
        // sorted by name. For example, three affiliate leagues with LeagueIds 5, 5 and 7 give two
        // entries.
        _distinctLeagues = _genderFilteredLeagues
            .GroupBy(l => l.LeagueId)
            .Select(g => (g.Key, _leagueNames.GetValueOrDefault(g.Key, string.Empty)))
            .OrderBy(l => l.Item2)
            .ToList();

        // Clears any league picked under the other gender so it cannot reach Save.
        _selectedLeagueId = 0;
        _selectedLeagueName = string.Empty;
        LeaguePicker.SelectedIndex = -1;
        LeaguePicker.ItemsSource = _distinctLeagues.Select(l => l.Item2).ToList();
        LeaguePicker.IsEnabled = _distinctLeagues.Count > 0;
        // Resetting the background also clears a red error colour left by a failed Save.
        LeaguePicker.BackgroundColor = Color.FromArgb("#1E3A5F");

        // Home and away stay empty and disabled until a league is chosen.
        _filteredLeagues = new();
        HomeLeaguePicker.SelectedIndex = -1;
        AwayLeaguePicker.SelectedIndex = -1;
        HomeLeaguePicker.ItemsSource = null;
        AwayLeaguePicker.ItemsSource = null;
        HomeLeaguePicker.IsEnabled = false;
        AwayLeaguePicker.IsEnabled = false;
        HomeLeaguePicker.BackgroundColor = Color.FromArgb("#1E3A5F");
        AwayLeaguePicker.BackgroundColor = Color.FromArgb("#1E3A5F");
    }

    private void OnHomeLeagueSelectedIndexChanged(object sender, EventArgs e)
    {
        var preserveAwayIdx = AwayLeaguePicker.SelectedIndex;
        // The away text is read before the away picker's ItemsSource is replaced, so the choice
        // can be found again in the new list.
        var preservedText = preserveAwayIdx >= 0 ? AwayLeaguePicker.Items[preserveAwayIdx] : null;

        // For example, with entries [A, B, C] and B chosen as home, the away list becomes [A, C].
        // An away choice of C is kept at its new index 1, and an away choice of B finds no match
        // and is cleared.
        var awayItems = HomeLeaguePicker.SelectedIndex >= 0
            ? _filteredLeagues.Where((_, i) => i != HomeLeaguePicker.SelectedIndex).Select(DisplayText).ToList()
            : _filteredLeagues.Select(DisplayText).ToList();

        AwayLeaguePicker.ItemsSource = awayItems;

        if (preservedText != null)
        {
            var newIdx = awayItems.IndexOf(preservedText);
            AwayLeaguePicker.SelectedIndex = newIdx;
        }
        else
        {
            AwayLeaguePicker.SelectedIndex = -1;
        }

        AwayLeaguePicker.IsEnabled = awayItems.Count > 0;
        AwayLeaguePicker.BackgroundColor = Color.FromArgb("#1E3A5F");
    }

    private void OnLeagueSelectedIndexChanged(object sender, EventArgs e)
    {
        // The index is -1 after ApplyGenderFilter clears the picker, and there is no entry to read
        // then.
        if (LeaguePicker.SelectedIndex < 0) return;

        (_selectedLeagueId, _selectedLeagueName) = _distinctLeagues[LeaguePicker.SelectedIndex];
        _filteredLeagues = _genderFilteredLeagues.Where(l => l.LeagueId == _selectedLeagueId).ToList();

        HomeLeaguePicker.SelectedIndex = -1;
        AwayLeaguePicker.SelectedIndex = -1;
        HomeLeaguePicker.ItemsSource = _filteredLeagues.Select(DisplayText).ToList();
        // The away list starts complete and is trimmed only once a home entry is picked.
        AwayLeaguePicker.ItemsSource = _filteredLeagues.Select(DisplayText).ToList();
        HomeLeaguePicker.IsEnabled = _filteredLeagues.Count > 0;
        AwayLeaguePicker.IsEnabled = _filteredLeagues.Count > 0;

        LeaguePicker.BackgroundColor = Color.FromArgb("#1E3A5F");
        HomeLeaguePicker.BackgroundColor = Color.FromArgb("#1E3A5F");
        AwayLeaguePicker.BackgroundColor = Color.FromArgb("#1E3A5F");
    }

    private void OnCancelClicked(object sender, EventArgs e)
    {
        Close(null);
    }

    private void OnSaveClicked(object sender, EventArgs e)
    {
        // The checks run in order. The first missing choice is painted red and Save returns
        // without closing; the red is cleared later by the gender, league or home handlers.
        if (_selectedGenderId == 0)
        {
            MaleButton.BackgroundColor = Color.FromArgb("#7F1D1D");
            FemaleButton.BackgroundColor = Color.FromArgb("#7F1D1D");
            return;
        }

        if (_selectedLeagueId == 0)
        {
            LeaguePicker.BackgroundColor = Color.FromArgb("#7F1D1D");
            return;
        }

        if (HomeLeaguePicker.SelectedIndex < 0)
        {
            HomeLeaguePicker.BackgroundColor = Color.FromArgb("#7F1D1D");
            return;
        }

        if (AwayLeaguePicker.SelectedIndex < 0)
        {
            AwayLeaguePicker.BackgroundColor = Color.FromArgb("#7F1D1D");
            return;
        }

        // The home picker holds every filtered entry, so its index maps directly.
        var homeLeague = _filteredLeagues[HomeLeaguePicker.SelectedIndex];

        var awayDisplayText = AwayLeaguePicker.Items[AwayLeaguePicker.SelectedIndex];
        // The away list may lack the home entry, so the chosen away item is found again by its
        // display text.
        var awayLeague = _filteredLeagues.First(l => DisplayText(l) == awayDisplayText);

        // The venue is optional; with none picked, the fixture's venue id is null.
        int? venueId = VenuePicker.SelectedIndex >= 0 ? _allVenues[VenuePicker.SelectedIndex].FederationVenueId : null;

        // The picked date, taken at midnight, plus the picked time gives that day at 15:00 by
        // default; a null date falls back to today and a null time to midnight.
        Close(new SqliteFederationFixture
        {
            CalendarSeasonId = _calendarSeasonId,
            FixtureDateTime = (FixtureDatePicker.Date ?? DateTime.Today).Date + (FixtureTimePicker.Time ?? TimeSpan.Zero),
            FederationFixtureLeagueId = _selectedLeagueId,
            FederationFixtureLeagueName = _selectedLeagueName,
            AffiliateLeagueId_Home = homeLeague.AffiliateLeagueV1Id,
            AffiliateLeagueId_Away = awayLeague.AffiliateLeagueV1Id,
            HomeLeagueId = homeLeague.LeagueId,
            HomeLeagueName = homeLeague.AffiliateLeagueName,
            AwayLeagueId = awayLeague.LeagueId,
            AwayLeagueName = awayLeague.AffiliateLeagueName,
            HomeAffiliateName = _affiliateNames.GetValueOrDefault(homeLeague.AssociationFederationAffiliateId, string.Empty),
            AwayAffiliateName = _affiliateNames.GetValueOrDefault(awayLeague.AssociationFederationAffiliateId, string.Empty),
            FederationFixtureGenderId = _selectedGenderId,
            FederationVenueId = venueId,
            Remarks = RemarksEntry.Text?.Trim() ?? string.Empty,
            SyncRequired = true,
            HomeTeamManagerMemberId = homeLeague.ManagerMemberId,
            HomeTeamCoachMemberId = homeLeague.CoachMemberId,
            AwayTeamManagerMemberId = awayLeague.ManagerMemberId,
            AwayTeamCoachMemberId = awayLeague.CoachMemberId
        });
    }
}
