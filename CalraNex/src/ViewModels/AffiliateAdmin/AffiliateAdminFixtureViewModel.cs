/*
 * Backs an affiliate admin screen that lists federation fixtures for the current calendar season.
 * LoadFixturesAsync reads the active season, its fixtures and all leagues from the SQLite
 * services. It flattens each fixture into a FixtureItem, stores the list in _allFixtures and then
 * calls ApplyFilterAndSort. That method builds FilteredFixtures, the bound list, from _allFixtures
 * using the date range, the search text and the sort choice, and it runs again whenever any of
 * those three inputs changes. Selecting an item navigates through Shell to a detail route keyed by
 * the fixture id.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Models.Sqlite;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CalraNex.ViewModels.AffiliateAdmin;

public partial class AffiliateAdminFixtureViewModel : ObservableObject
{
    private readonly ISqliteFederationFixtureService _fixtureService;
    private readonly ISqliteCalendarSeasonService _calendarSeasonService;
    private readonly ISqliteLeagueService _leagueService;
    
    /// <summary>
    /// Guards LoadFixturesAsync against overlapping runs.
    /// </summary>
    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string _statusMessage = string.Empty;

    /// <summary>
    /// These backing fields sit behind handwritten properties, so each assignment also re-runs
    /// ApplyFilterAndSort.
    /// </summary>
    private DateTime _filterFromDate;

    private DateTime _filterToDate;

    public DateTime FilterFromDate
    {
        get => _filterFromDate;
        set
        {
            // SetProperty raises PropertyChanged only when the value differs, but the filter below
            // runs on every assignment, even an unchanged one.
            SetProperty(ref _filterFromDate, value);
            ApplyFilterAndSort();
        }
    }

    public DateTime FilterToDate
    {
        get => _filterToDate;
        set
        {
            SetProperty(ref _filterToDate, value);
            ApplyFilterAndSort();
        }
    }

    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>
    /// Any value outside 0 to 3 keeps the load order, which is date ascending.
    /// </summary>
    [ObservableProperty]
    private int _selectedSortIndex = -1; // -1 = none, 0 = Date Ascending, 1 = Date Descending, 2 = League A-Z, 3 = League Z-A

    [ObservableProperty]
    private ObservableCollection<FixtureItem> _filteredFixtures = new();

    /// <summary>
    /// Holds the full unfiltered season list; FilteredFixtures holds these same FixtureItem
    /// instances, not copies.
    /// </summary>
    private List<FixtureItem> _allFixtures = new();

    public AffiliateAdminFixtureViewModel(
        ISqliteFederationFixtureService fixtureService,
        ISqliteCalendarSeasonService calendarSeasonService,
        ISqliteLeagueService leagueService)
    {
        _fixtureService = fixtureService;
        _calendarSeasonService = calendarSeasonService;
        _leagueService = leagueService;

        // Both setters call ApplyFilterAndSort while _allFixtures is still empty, and during the
        // first assignment FilterToDate is still DateTime.MinValue, so this only produces an empty
        // FilteredFixtures; real data arrives with LoadFixturesAsync.
        FilterFromDate = DateTime.Today;
        FilterToDate = DateTime.Today.AddDays(7);
    }

    partial void OnSearchTextChanged(string value)
    {
        ApplyFilterAndSort();
    }

    partial void OnSelectedSortIndexChanged(int value)
    {
        ApplyFilterAndSort();
    }

    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    [RelayCommand]
    public async Task LoadFixturesAsync()
    {
        // A second call made while one is running returns at once instead of queuing.
        if (IsBusy) return;

        try
        {
            IsBusy = true;
            StatusMessage = string.Empty;

            // Obter época de calendário ativa
            var calendarSeason = await _calendarSeasonService
                .GetCurrentCalendarSeasonFromSqliteAsync();

            // The finally block still clears IsBusy after this early return, and the lists shown
            // before are left unchanged.
            if (calendarSeason == null)
            {
                StatusMessage = "No active calendar season found.";
                return;
            }

            // Carregar fixtures da época ativa via SQL local
            var fixtures = (await _fixtureService
                .GetFederationFixturesByCalendarSeasonAsync(calendarSeason.CalendarSeasonId))
                .ToList();

            // Carregar leagues para mapear LeagueId → LeagueName
            var leagues = await _leagueService.GetSqliteLeaguesAsync();
            // Grouping first means a duplicated LeagueId keeps its first name instead of making
            // ToDictionary throw; a null name becomes empty.
            var leagueDict = leagues
                .GroupBy(l => l.LeagueId)
                .ToDictionary(g => g.Key, g => g.First().LeagueName ?? string.Empty);

            // The counter is captured by the Select lambda and advances as ToList enumerates after
            // the date sort, so items get 0, 1, 2 in date order; ApplyFilterAndSort renumbers them
            // straight afterwards.
            int index = 0;
            // LeagueName comes from the lookup by HomeLeagueId and is empty when that id is null
            // or not found; every other text field has null replaced with empty.
            _allFixtures = fixtures
                .OrderBy(f => f.FixtureDateTime)
                .Select(f => new FixtureItem
                {
                    Index = index++,
                    FederationFixtureId = f.FederationFixtureId,
                    FixtureDateTime = f.FixtureDateTime,
                    HomeLeagueName = f.HomeLeagueName ?? string.Empty,
                    AwayLeagueName = f.AwayLeagueName ?? string.Empty,
                    HomeAffiliateName = f.HomeAffiliateName ?? string.Empty,
                    AwayAffiliateName = f.AwayAffiliateName ?? string.Empty,
                    LeagueName = f.HomeLeagueId.HasValue
                        ? leagueDict.GetValueOrDefault(f.HomeLeagueId.Value, string.Empty)
                        : string.Empty,
                    FederationFixtureLeagueName = f.FederationFixtureLeagueName ?? string.Empty,
                    FederationName = f.FederationName ?? string.Empty,
                    Remarks = f.Remarks ?? string.Empty,
                    FixtureStatusId = f.FixtureStatusId,
                    FixtureStatus = f.FixtureStatus ?? string.Empty,
                })
                .ToList();

            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            // Only the exception message is shown and written to the console; the exception is not
            // rethrown.
            StatusMessage = $"Error loading fixtures: {ex.Message}";
            Console.WriteLine($"[AffiliateAdminFixtureViewModel] {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Rebuilds FilteredFixtures from _allFixtures on each call. Both date bounds compare calendar
    /// dates only and are inclusive, so with the constructor defaults a fixture at any time from
    /// today through the seventh day ahead passes, eight days in all; if FilterFromDate is later
    /// than FilterToDate the result is empty.
    /// </summary>
    private void ApplyFilterAndSort()
    {
        // Aplicar filtro de datas
        var filtered = _allFixtures.Where(f =>
            f.FixtureDateTime.Date >= FilterFromDate.Date &&
            f.FixtureDateTime.Date <= FilterToDate.Date);

        // Aplicar filtro de texto (pesquisa em League A, League B, Affiliate A e Affiliate B)
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // The query and each field are both lowercased, which makes this a case-insensitive
            // substring match; the looked-up LeagueName is searched as well.
            var searchLower = SearchText.ToLower();
            filtered = filtered.Where(f =>
                f.HomeLeagueName.ToLower().Contains(searchLower) ||
                f.AwayLeagueName.ToLower().Contains(searchLower) ||
                f.HomeAffiliateName.ToLower().Contains(searchLower) ||
                f.AwayAffiliateName.ToLower().Contains(searchLower) ||
                f.LeagueName.ToLower().Contains(searchLower));
        }

        // Aplicar ordenação
        filtered = SelectedSortIndex switch
        {
            0 => filtered.OrderBy(f => f.FixtureDateTime), // Date Ascending
            1 => filtered.OrderByDescending(f => f.FixtureDateTime), // Date Descending
            2 => filtered.OrderBy(f => f.HomeLeagueName), // League A-Z
            3 => filtered.OrderByDescending(f => f.HomeLeagueName), // League Z-A
            _ => filtered
        };

        // Atualizar coleção filtrada
        int index = 0;
        // The Select is lazy and runs as the collection constructor enumerates it, so Index
        // becomes the position in this filtered, sorted view. Because the items are shared with
        // _allFixtures, an item's Index reflects only the latest pass. Assigning a new collection
        // raises a single change for FilteredFixtures.
        FilteredFixtures = new ObservableCollection<FixtureItem>(
            filtered.Select(f => { f.Index = index++; return f; }));
    }

    [RelayCommand]
    private async Task SelectFixtureAsync(FixtureItem fixture)
    {
        // A null parameter from the view is ignored.
        if (fixture == null) return;

        // The id travels as the fixtureId query parameter of the route string.
        await Shell.Current.GoToAsync($"affiliateadminfixturedetail?fixtureId={fixture.FederationFixtureId}");
    }
}

/// <summary>
/// Flat, bindable row for one fixture. Only the four name properties and the two display strings
/// raise PropertyChanged; the rest are plain auto-properties.
/// </summary>
public class FixtureItem : INotifyPropertyChanged
{
    private string _homeLeagueName = string.Empty;
    private string _awayLeagueName = string.Empty;
    private string _homeAffiliateName = string.Empty;
    private string _awayAffiliateName = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string name) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    public int Index { get; set; }

    public int FederationFixtureId { get; set; }
    public DateTime FixtureDateTime { get; set; }

    // LeagueA = HomeLeagueName
    public string HomeLeagueName
    {
        get => _homeLeagueName;
        // Null becomes empty. The setter also raises a change for HomeTeamDisplay, which holds its
        // own stored string and is not computed from this value.
        set { _homeLeagueName = value ?? string.Empty; OnPropertyChanged(nameof(HomeLeagueName)); OnPropertyChanged(nameof(HomeTeamDisplay)); }
    }

    // LeagueB = AwayLeagueName
    public string AwayLeagueName
    {
        get => _awayLeagueName;
        set { _awayLeagueName = value ?? string.Empty; OnPropertyChanged(nameof(AwayLeagueName)); OnPropertyChanged(nameof(AwayTeamDisplay)); }
    }

    // AffiliateA = HomeAffiliateName
    public string HomeAffiliateName
    {
        get => _homeAffiliateName;
        set { _homeAffiliateName = value ?? string.Empty; OnPropertyChanged(nameof(HomeAffiliateName)); OnPropertyChanged(nameof(HomeTeamDisplay)); }
    }

    // AffiliateB = AwayAffiliateName
    public string AwayAffiliateName
    {
        get => _awayAffiliateName;
        set { _awayAffiliateName = value ?? string.Empty; OnPropertyChanged(nameof(AwayAffiliateName)); OnPropertyChanged(nameof(AwayTeamDisplay)); }
    }

    public string LeagueName { get; set; } = string.Empty;
    public string FederationFixtureLeagueName { get; set; } = string.Empty;
    public string FederationName { get; set; } = string.Empty;
    public string Remarks { get; set; } = string.Empty;
    public int? FixtureStatusId { get; set; }
    public string FixtureStatus { get; set; } = string.Empty;

    /// <summary>
    /// True when either the status id is 4 or the status text equals SignedOff ignoring case, so
    /// either source alone is enough.
    /// </summary>
    public bool IsSignedOff =>
        FixtureStatusId == 4 || string.Equals(FixtureStatus, "SignedOff", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Formatted with the current culture as a two-digit day, an abbreviated month name and a
    /// four-digit year; TimeText uses 24-hour hours and minutes.
    /// </summary>
    public string DateText => FixtureDateTime.ToString("dd MMM yyyy");
    public string TimeText => FixtureDateTime.ToString("HH:mm");
    /// <summary>
    /// Checks FederationFixtureLeagueName, not LeagueName.
    /// </summary>
    public bool HasLeagueName => !string.IsNullOrWhiteSpace(FederationFixtureLeagueName);

    // Display strings
    private string _homeTeamDisplay = string.Empty;
    private string _awayTeamDisplay = string.Empty;

    public string HomeTeamDisplay
    {
        get => _homeTeamDisplay;
        set { _homeTeamDisplay = value ?? string.Empty; OnPropertyChanged(nameof(HomeTeamDisplay)); }
    }

    public string AwayTeamDisplay
    {
        get => _awayTeamDisplay;
        set { _awayTeamDisplay = value ?? string.Empty; OnPropertyChanged(nameof(AwayTeamDisplay)); }
    }

    /// <summary>
    /// Cuts to at most maxLength characters, so Truncate("Harbour", 4) gives "Harb". A value of
    /// four or fewer characters comes back unchanged, and null or empty gives empty. A negative
    /// maxLength makes Substring throw for any non-empty value.
    /// </summary>
    public static string Truncate(string value, int maxLength)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;
        return value.Length > maxLength ? value.Substring(0, maxLength) : value;
    }
}

/// <summary>
/// Plain data holder for a member choice; its strings start empty instead of null.
/// </summary>
public class MemberOption
{
    public int MemberId { get; set; }
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string MemberCode { get; set; } = string.Empty;
    public string MemberName { get; set; } = string.Empty;
    public string MemberSurname { get; set; } = string.Empty;
}

/// <summary>
/// Pairs an id with a display name for a gender choice.
/// </summary>
public class GenderOption
{
    public int GenderId { get; set; }
    public string GenderName { get; set; } = string.Empty;
}
