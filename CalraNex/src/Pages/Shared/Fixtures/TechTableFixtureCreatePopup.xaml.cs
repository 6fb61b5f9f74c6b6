/*
 * Collects the details of a new fixture and returns them when the popup closes. Choosing a gender
 * narrows the affiliate leagues and fills the league picker with distinct leagues. Choosing a
 * league fills the home and away pickers with that league's affiliates, and choosing a home team
 * rebuilds the away list without it. Save checks gender, league, home and away in that order, then
 * closes with a SqliteFederationFixture; Cancel closes with no result. The filtered lists are kept
 * index-aligned with their pickers, so each picker's selected index can be read back into its
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Maui.Views;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Pages.Shared.Fixtures;

public partial class TechTableFixtureCreatePopup : Popup
{
    private readonly IReadOnlyList<SqliteLeague> _allLeagues;
    private readonly IReadOnlyList<SqliteAffiliateLeague> _allAffiliateLeagues;
    private readonly IReadOnlyList<SqliteFederationVenue> _allVenues;
    private readonly IReadOnlyDictionary<int, string> _leagueNames;
    private readonly IReadOnlyDictionary<int, string> _affiliateNames;
    /// <summary>
    /// Affiliates matching both the chosen gender and league, in the same order as the home
    /// picker's items; the away picker may have one item removed, so its index cannot be used here
    /// directly.
    /// </summary>
    private List<SqliteAffiliateLeague> _filteredLeagues = new();
    private List<SqliteAffiliateLeague> _genderFilteredLeagues = new();
    /// <summary>
    /// One entry per league, index-aligned with LeaguePicker's items, so the picker index maps
    /// straight to a LeagueId.
    /// </summary>
    private List<(int LeagueId, string LeagueName)> _distinctLeagues = new();
    /// <summary>
    /// Save treats 0 as no league chosen.
    /// </summary>
    private int    _selectedLeagueId;
    private string _selectedLeagueName = string.Empty;
    private readonly int _calendarSeasonId;
    /// <summary>
    /// Stays 0 until a gender button is clicked; Save treats 0 as unset.
    /// </summary>
    private int _selectedGenderId;
    private const int GenderFemale = 1;
    private const int GenderMale   = 2;

    public TechTableFixtureCreatePopup(
        IReadOnlyList<SqliteLeague>           leagues,
        IReadOnlyList<SqliteAffiliateLeague>  affiliateLeagues,
        IReadOnlyList<SqliteFederationVenue>  venues,
        int          calendarSeasonId,
        IReadOnlyDictionary<int, string> leagueNames,
        IReadOnlyDictionary<int, string> affiliateNames)
    {
        InitializeComponent();
        Size = new Microsoft.Maui.Graphics.Size(326, 660);
        _allLeagues         = leagues;
        _allAffiliateLeagues = affiliateLeagues;
        _allVenues          = venues;
        _calendarSeasonId   = calendarSeasonId;
        _leagueNames        = leagueNames;
        _affiliateNames     = affiliateNames;

        FixtureDatePicker.Date         = DateTime.Today;
        // Defaults the kick-off time to 15:00.
        FixtureTimePicker.Time         = TimeSpan.FromHours(15);
        // Venue names are listed in _allVenues order, so Save can index _allVenues with
        // VenuePicker.SelectedIndex.
        VenuePicker.ItemsSource        = _allVenues.Select(v => v.FederationVenueName).ToList();
    }

    private void OnGenderMaleClicked(object? sender, EventArgs e)   => ApplyGenderFilter(GenderMale);
    private void OnGenderFemaleClicked(object? sender, EventArgs e) => ApplyGenderFilter(GenderFemale);

    private string DisplayText(SqliteAffiliateLeague l)
    {
        // For example, an affiliate name "North" and league name "U12" give "North – U12"; with no
        // name for the id, only "U12" is shown.
        var aff = _affiliateNames.GetValueOrDefault(l.AssociationFederationAffiliateId, string.Empty);
        return string.IsNullOrEmpty(aff) ? l.AffiliateLeagueName : $"{aff} – {l.AffiliateLeagueName}";
    }

    private void ApplyGenderFilter(int genderId)
    {
        _selectedGenderId     = genderId;
        _genderFilteredLeagues = _allAffiliateLeagues.Where(l => l.GenderId == genderId).ToList();

        // Highlight selected gender
        MaleButton.BackgroundColor   = genderId == GenderMale   ? Microsoft.Maui.Graphics.Color.FromArgb("#1D4ED8") : Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");
        MaleButton.TextColor         = genderId == GenderMale   ? Microsoft.Maui.Graphics.Colors.White : Microsoft.Maui.Graphics.Color.FromArgb("#B0B0B0");
        FemaleButton.BackgroundColor = genderId == GenderFemale ? Microsoft.Maui.Graphics.Color.FromArgb("#1D4ED8") : Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");
        FemaleButton.TextColor       = genderId == GenderFemale ? Microsoft.Maui.Graphics.Colors.White : Microsoft.Maui.Graphics.Color.FromArgb("#B0B0B0");

        // Groups by LeagueId so each league appears once, then sorts by name; a league with no
        // entry in _leagueNames gets an empty name and sorts first.
        _distinctLeagues = _genderFilteredLeagues
            .GroupBy(l => l.LeagueId)
            .Select(g => (LeagueId: g.Key, LeagueName: _leagueNames.GetValueOrDefault(g.Key, string.Empty)))
            .OrderBy(l => l.LeagueName)
            .ToList();

        // The league list has just been replaced, so any earlier league choice is cleared rather
        // than left pointing into a different list.
        _selectedLeagueId   = 0;
        _selectedLeagueName = string.Empty;
        LeaguePicker.SelectedIndex = -1;
        LeaguePicker.ItemsSource   = _distinctLeagues.Select(l => l.LeagueName).ToList();
        LeaguePicker.IsEnabled     = _distinctLeagues.Count > 0;
        LeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");

        // Reset affiliate pickers until league is chosen
        _filteredLeagues = new();
        // _filteredLeagues is emptied before these resets so that any away list rebuilt from it is
        // empty too.
        HomeLeaguePicker.SelectedIndex = -1;
        AwayLeaguePicker.SelectedIndex = -1;
        HomeLeaguePicker.ItemsSource   = null;
        AwayLeaguePicker.ItemsSource   = null;
        HomeLeaguePicker.IsEnabled     = false;
        AwayLeaguePicker.IsEnabled     = false;
        HomeLeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");
        AwayLeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");
    }

    private void OnHomeLeagueSelectedIndexChanged(object? sender, EventArgs e)
    {
        // Refresh away list: exclude whatever home team is then selected
        int awayIdx = AwayLeaguePicker.SelectedIndex;
        // The away choice is remembered by its text because rebuilding the list shifts indexes.
        string? awayPreviousName = awayIdx >= 0 ? AwayLeaguePicker.Items[awayIdx] : null;

        // Example: for filtered [A, B, C] with home index 1 (B), the away items are [A, C]; an
        // earlier away choice of C then moves from index 2 to index 1.
        var awayItems = HomeLeaguePicker.SelectedIndex >= 0
            ? _filteredLeagues.Where((_, i) => i != HomeLeaguePicker.SelectedIndex).Select(DisplayText).ToList()
            : _filteredLeagues.Select(DisplayText).ToList();

        AwayLeaguePicker.ItemsSource = awayItems;

        if (awayPreviousName != null)
        {
            int newIdx = awayItems.IndexOf(awayPreviousName);
            AwayLeaguePicker.SelectedIndex = newIdx; // -1 if now excluded
        }
        else
        {
            AwayLeaguePicker.SelectedIndex = -1;
        }

        AwayLeaguePicker.IsEnabled       = awayItems.Count > 0;
        AwayLeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");
    }

    private void OnLeagueSelectedIndexChanged(object? sender, EventArgs e)
    {
        // A negative index comes from the reset in ApplyGenderFilter; the method returns so no
        // league is read from the cleared list.
        if (LeaguePicker.SelectedIndex < 0) return;
        var dl = _distinctLeagues[LeaguePicker.SelectedIndex];
        _selectedLeagueId   = dl.LeagueId;
        _selectedLeagueName = dl.LeagueName;

        _filteredLeagues = _genderFilteredLeagues
            .Where(l => l.LeagueId == _selectedLeagueId)
            .ToList();

        HomeLeaguePicker.SelectedIndex = -1;
        AwayLeaguePicker.SelectedIndex = -1;
        // Both lists start with every affiliate of the league; a home choice later trims the away
        // list.
        HomeLeaguePicker.ItemsSource   = _filteredLeagues.Select(DisplayText).ToList();
        AwayLeaguePicker.ItemsSource   = _filteredLeagues.Select(DisplayText).ToList();
        HomeLeaguePicker.IsEnabled     = _filteredLeagues.Count > 0;
        AwayLeaguePicker.IsEnabled     = _filteredLeagues.Count > 0;
        LeaguePicker.BackgroundColor    = Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");
        HomeLeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");
        AwayLeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#1E3A5F");
    }

    private void OnCancelClicked(object? sender, EventArgs e) => Close();

    private void OnSaveClicked(object? sender, EventArgs e)
    {
        // Each check marks the first missing field with the error color and returns without
        // closing. The color is set back when that field is next changed through the gender,
        // league or home handlers.
        if (_selectedGenderId == 0)
        {
            MaleButton.BackgroundColor   = Microsoft.Maui.Graphics.Color.FromArgb("#7F1D1D");
            FemaleButton.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#7F1D1D");
            return;
        }

        if (_selectedLeagueId == 0)
        {
            LeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#7F1D1D");
            return;
        }

        if (HomeLeaguePicker.SelectedIndex < 0)
        {
            HomeLeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#7F1D1D");
            return;
        }

        if (AwayLeaguePicker.SelectedIndex < 0)
        {
            AwayLeaguePicker.BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#7F1D1D");
            return;
        }

        // The home picker lists _filteredLeagues in full and in order, so its index selects the
        // entry directly.
        var home = _filteredLeagues[HomeLeaguePicker.SelectedIndex];
        var awayDisplayText = AwayLeaguePicker.Items[AwayLeaguePicker.SelectedIndex];
        // The away index may be shifted by the excluded home entry, so the affiliate is found
        // again by matching its display text.
        var away = _filteredLeagues.First(l => DisplayText(l) == awayDisplayText);

        Close(new SqliteFederationFixture
        {
            CalendarSeasonId         = _calendarSeasonId,
            FixtureDateTime          = (FixtureDatePicker.Date ?? DateTime.Today).Date + (FixtureTimePicker.Time ?? TimeSpan.Zero),
            FederationFixtureLeagueId = _selectedLeagueId,
            FederationFixtureLeagueName = _selectedLeagueName,
            AffiliateLeagueId_Home   = home.AffiliateLeagueV1Id,
            AffiliateLeagueId_Away   = away.AffiliateLeagueV1Id,
            HomeLeagueId             = home.LeagueId,
            HomeLeagueName           = home.AffiliateLeagueName,
            AwayLeagueId             = away.LeagueId,
            AwayLeagueName           = away.AffiliateLeagueName,
            FederationVenueId        = VenuePicker.SelectedIndex >= 0
                                          ? _allVenues[VenuePicker.SelectedIndex].FederationVenueId
                                          : null,
            Remarks                  = RemarksEntry.Text,
            FederationFixtureGenderId= _selectedGenderId,
            HomeTeamManagerMemberId  = home.ManagerMemberId,
            HomeTeamCoachMemberId    = home.CoachMemberId,
            AwayTeamManagerMemberId  = away.ManagerMemberId,
            AwayTeamCoachMemberId    = away.CoachMemberId,
        });
    }
}
