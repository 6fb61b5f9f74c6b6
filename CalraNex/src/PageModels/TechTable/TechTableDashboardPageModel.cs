/*
 * Builds a dashboard of fixtures assigned to the signed-in member as tech-table official for the
 * current season. LoadAsync resolves the season, looks up the member by the email held in
 * SecureStorage and keeps only fixtures whose tech-table member ID is one of that member's IDs. It
 * then sets summary counts, a league breakdown and a five-item upcoming list, and stores every
 * fixture, with event counts and umpire names, in _allFixtures. ApplyFilterAndSort rebuilds
 * FilteredFixtures from that list whenever the search, date, status or sort inputs change. IsBusy
 * stops loads from overlapping, and loads start from the constructor, RefreshCommand and
 * sync-completed messages.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Messages;
using CalraNex.Models;
using CalraNex.ViewModels.TechTableAdmin;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CalraNex.PageModels.TechTable;

public class TechTableDashboardPageModel : INotifyPropertyChanged
{
    public ICommand RefreshCommand { get; }
    public ICommand GoToFixtureCommand { get; }
    public ICommand DownloadFixtureResourceCommand { get; }

    public bool IsBusy
    {
        get => _isBusy;
        // Raising ChangeCanExecute here lets the refresh control disable while a load runs and
        // re-enable when LoadAsync's finally block clears the flag; it only works because
        // RefreshCommand is built as a Command.
        private set { _isBusy = value; OnPropertyChanged(); (RefreshCommand as Command)?.ChangeCanExecute(); }
    }

    /// <summary>
    /// The four event services are queried once per side for every fixture in LoadAsync; the member
    /// services resolve the signed-in member and map member IDs to display names.
    /// </summary>
    private readonly ISqliteCalendarSeasonService                 _calendarSeasonService;
    private readonly ISqliteFederationFixtureService              _fixtureService;
    private readonly ISqliteCurrentSeasonMemberService                _currentSeasonMemberService;
    private readonly ISqliteFixtureGoalEventService               _goalEventService;
    private readonly ISqliteFixtureCardEventService               _cardEventService;
    private readonly ISqliteFixturePenaltyCornerEventService      _penaltyCornerEventService;
    private readonly ISqliteFixturePenaltyEventService            _penaltyEventService;
    private readonly ISqliteAllCurrentSeasonMemberService          _allCurrentSeasonMemberService;

    private bool _isBusy;

    // ── Summary stat properties ──────────────────────────────────────────────
    private string _currentSeasonName = "—";
    public string CurrentSeasonName
    {
        get => _currentSeasonName;
        private set { _currentSeasonName = value; OnPropertyChanged(); }
    }

    private int _totalMatchesSat;
    public int TotalMatchesSat
    {
        get => _totalMatchesSat;
        private set { _totalMatchesSat = value; OnPropertyChanged(); }
    }

    private int _upcomingFixturesCount;
    public int UpcomingFixturesCount
    {
        get => _upcomingFixturesCount;
        private set { _upcomingFixturesCount = value; OnPropertyChanged(); }
    }

    private int _completedMatchesCount;
    public int CompletedMatchesCount
    {
        get => _completedMatchesCount;
        private set { _completedMatchesCount = value; OnPropertyChanged(); }
    }

    private int _leagueCount;
    public int LeagueCount
    {
        get => _leagueCount;
        private set { _leagueCount = value; OnPropertyChanged(); }
    }

    private bool _hasLeagueBreakdown;
    public bool HasLeagueBreakdown
    {
        get => _hasLeagueBreakdown;
        // The inverse property has no backing field, so this setter also raises its change
        // notification to keep both bindings in step.
        private set { _hasLeagueBreakdown = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasNoLeagueBreakdown)); }
    }
    public bool HasNoLeagueBreakdown => !HasLeagueBreakdown;

    public ObservableCollection<UmpireLeagueCount> LeagueBreakdown { get; } = new();

    private bool _hasUpcomingFixtures;
    public bool HasUpcomingFixtures
    {
        get => _hasUpcomingFixtures;
        private set { _hasUpcomingFixtures = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasNoUpcomingFixtures)); }
    }
    public bool HasNoUpcomingFixtures => !HasUpcomingFixtures;

    public ObservableCollection<AdminFixtureItem> UpcomingFixtures { get; } = new();

    // ── Filter & Sort ─────────────────────────────────────────────────────────
    private string _searchText = string.Empty;
    public string SearchText
    {
        get => _searchText;
        // The equality check stops a binding echo from running the filter again when the value has
        // not changed; each real change rebuilds FilteredFixtures at once.
        set { if (_searchText != value) { _searchText = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
    }

    private DateTime _filterFromDate;
    public DateTime FilterFromDate
    {
        get => _filterFromDate;
        set { if (_filterFromDate != value) { _filterFromDate = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
    }

    private DateTime _filterToDate;
    public DateTime FilterToDate
    {
        get => _filterToDate;
        set { if (_filterToDate != value) { _filterToDate = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
    }

    /// <summary>
    /// The default of 1 selects "Date (Latest First)" in SortOptions, so the list opens newest
    /// first.
    /// </summary>
    private int _selectedSortIndex = 1;
    public int SelectedSortIndex
    {
        get => _selectedSortIndex;
        set { if (_selectedSortIndex != value) { _selectedSortIndex = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
    }

    /// <summary>
    /// The value indexes FixtureStatusFilterOptions, so it must stay within 0 to 3; 0 means no
    /// status filtering.
    /// </summary>
    private int _selectedStatusFilterIndex;
    public int SelectedStatusFilterIndex
    {
        get => _selectedStatusFilterIndex;
        set { if (_selectedStatusFilterIndex != value) { _selectedStatusFilterIndex = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
    }

    /// <summary>
    /// The order must line up with SelectedStatusFilterIndex, and entries 1 to 3 are compared
    /// case-insensitively against each item's FixtureStatus text.
    /// </summary>
    public static readonly string[] FixtureStatusFilterOptions =
        ["All Statuses", "Pending", "In Progress", "Signed Off"];

    /// <summary>
    /// Holds the unfiltered items from the latest load; it is replaced as a whole, never edited,
    /// and is the only source ApplyFilterAndSort reads.
    /// </summary>
    private List<AdminFixtureItem> _allFixtures = new();

    private ObservableCollection<AdminFixtureItem> _filteredFixtures = new();
    public ObservableCollection<AdminFixtureItem> FilteredFixtures
    {
        get => _filteredFixtures;
        // The collection is swapped rather than edited, so the count-based flags are raised here;
        // nothing else notifies them.
        private set { _filteredFixtures = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasFilteredFixtures)); OnPropertyChanged(nameof(HasNoFilteredFixtures)); }
    }
    public bool HasFilteredFixtures => FilteredFixtures.Count > 0;
    public bool HasNoFilteredFixtures => FilteredFixtures.Count == 0;

    private List<string> _sortOptions = new();
    public List<string> SortOptions
    {
        get => _sortOptions;
        private set { _sortOptions = value; OnPropertyChanged(); }
    }

    // ── Constructor ───────────────────────────────────────────────────────────
    public TechTableDashboardPageModel(
        ISqliteCalendarSeasonService calendarSeasonService,
        ISqliteFederationFixtureService fixtureService,
        ISqliteCurrentSeasonMemberService currentSeasonMemberService,
        ISqliteFixtureGoalEventService goalEventService,
        ISqliteFixtureCardEventService cardEventService,
        ISqliteFixturePenaltyCornerEventService penaltyCornerEventService,
        ISqliteFixturePenaltyEventService penaltyEventService,
        ISqliteAllCurrentSeasonMemberService allCurrentSeasonMemberService)
    {
        _calendarSeasonService                 = calendarSeasonService;
        _fixtureService                        = fixtureService;
        _currentSeasonMemberService                = currentSeasonMemberService;
        _goalEventService                      = goalEventService;
        _cardEventService                      = cardEventService;
        _penaltyCornerEventService             = penaltyCornerEventService;
        _penaltyEventService                   = penaltyEventService;
        _allCurrentSeasonMemberService         = allCurrentSeasonMemberService;

        // These go through the property setters, so each runs ApplyFilterAndSort over the
        // still-empty list. The window runs from 180 days before today to 90 days after.
        FilterFromDate = DateTime.Today.AddDays(-180);
        FilterToDate   = DateTime.Today.AddDays(90);

        SortOptions = [
            "Date (Earliest First)",
            "Date (Latest First)",
            "League (A-Z)",
            "League (Z-A)"
        ];

        // The task is discarded because LoadAsync catches its own exceptions; the can-execute
        // check reads IsBusy, which is re-evaluated through ChangeCanExecute.
        RefreshCommand = new Command(() => _ = LoadAsync(), () => !IsBusy);
        // A row opens the fixture's team sheet; its Download button shares that fixture's row of
        // the list export.
        GoToFixtureCommand = new Command<AdminFixtureItem>(async f =>
        {
            // A null parameter is ignored, so the command does nothing when no item is bound.
            if (f is not null) await Shell.Current.GoToAsync($"techtablefixturedetail?fixtureId={f.FederationFixtureId}");
        });
        DownloadFixtureResourceCommand = new Command<AdminFixtureItem>(async f =>
        {
            if (f is null) return;
            // The name comes from the fixture ID and its date as yyyyMMdd, so fixture 42 gives
            // TechTable_Fixture_42_<yyyyMMdd>.csv, and exporting the same fixture again overwrites
            // the cached file.
            var path = Path.Combine(FileSystem.CacheDirectory, $"TechTable_Fixture_{f.FederationFixtureId}_{f.FixtureDateTime:yyyyMMdd}.csv");
            // The page's list CSV builder is given a one-item array, so the file has the same
            // layout as a single row of the full export.
            await File.WriteAllTextAsync(path, Pages.TechTable.TechTableDashboardPage.BuildCsv([f]), System.Text.Encoding.UTF8);
            await Share.Default.RequestAsync(new ShareFileRequest { Title = "Download Fixture", File = new ShareFile(path, "text/csv") });
        });

        // The weak-reference messenger lets this registration exist without keeping the page model
        // alive. The reload runs on the main thread, and it does nothing if a load is already in
        // progress.
        WeakReferenceMessenger.Default.Register<CalraNex.Messages.SyncCompletedMessage>(this, async (_, _) =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () => await LoadAsync());
        });

        // The first load starts without being awaited, so the constructor returns before any data
        // is present.
        _ = LoadAsync();
    }

    // ── Load dashboard data ───────────────────────────────────────────────────
    public async Task LoadAsync()
    {
        // A second call during a load returns at once instead of queuing, so its request is
        // dropped.
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            // 1. Get current season from SQLite
            var season = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
            // A dash is shown when no current season exists; ClearDashboardAsync leaves this name
            // as set here.
            CurrentSeasonName = season?.Name ?? "—";

            // Each missing prerequisite (season, email, member) clears the dashboard so data from
            // a previous load is not left showing.
            if (season is null)
            {
                await ClearDashboardAsync();
                return;
            }

            // 2. Find the logged-in member via SecureStorage email
            var email = await SecureStorage.GetAsync("auth_email");
            if (string.IsNullOrWhiteSpace(email))
            {
                await ClearDashboardAsync();
                return;
            }

            var member = await _currentSeasonMemberService.GetByEmailAsync(email);
            // An email with no matching current-season member is handled the same way as a missing
            // email.
            if (member is null)
            {
                await ClearDashboardAsync();
                return;
            }

            // 3. Load all fixtures for this season assigned to this member
            var allFixtures = (await _fixtureService.GetFederationFixturesByCalendarSeasonAsync(season.CalendarSeasonId))
                .Where(f => IsAssignedToTechTable(f, member))
                .GroupBy(f => f.FederationFixtureId)
                .Select(g => g.First())
                .ToList();

            // Summary: total fixtures with signed-off check
            TotalMatchesSat = allFixtures.Count;

            // A fixture counts as completed if either the status text matches "Signed Off"
            // ignoring case or its status ID is 3.
            CompletedMatchesCount = allFixtures.Count(f =>
                string.Equals(f.FixtureStatus, "Signed Off", StringComparison.OrdinalIgnoreCase) ||
                f.FixtureStatusId == 3);

            // Only the date part is compared, so fixtures later today still count as upcoming.
            UpcomingFixturesCount = allFixtures.Count(f => f.FixtureDateTime.Date >= DateTime.Today);

            // League breakdown
            var leagueBreakdown = allFixtures
                .GroupBy(GetLeagueName, StringComparer.OrdinalIgnoreCase)
                .Select(g => new UmpireLeagueCount { LeagueName = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ThenBy(x => x.LeagueName)
                .ToList();

            // Groups are keyed case-insensitively by GetLeagueName, so "Premier" and "premier"
            // merge under whichever spelling came first. They are ordered by count descending,
            // then by name, and LeagueCount is the number of distinct groups.
            LeagueCount = leagueBreakdown.Count;

            // 4. Load all current season members to map IDs to names
            var allMembersList = await _allCurrentSeasonMemberService.GetAllMembersAsync();
            // ToDictionary throws on a repeated MemberId; the catch block would then clear the
            // dashboard.
            var allMembers = allMembersList.ToDictionary(m => m.MemberId);

            // 5. MAP UI items
            var items = new List<AdminFixtureItem>();
            // Indexes follow newest-first order here, but ApplyFilterAndSort renumbers them for
            // the visible view.
            int index = 0;

            // Each fixture awaits eight event queries in sequence, so twenty fixtures mean 160
            // round trips before anything is shown.
            foreach (var f in allFixtures.OrderByDescending(f => f.FixtureDateTime))
            {
                // Scores are counts of goal events per side, not a stored result, so a fixture
                // with no recorded goals shows 0–0.
                var homeGoalCount = (await _goalEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).Count();
                var awayGoalCount = (await _goalEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).Count();

                var homeCards = (await _cardEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).ToList();
                var awayCards = (await _cardEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).ToList();
                // Cards are pooled across both sides because the item carries only match-wide card
                // totals by colour.
                var allCards = homeCards.Concat(awayCards).ToList();

                var homePC = (await _penaltyCornerEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).Count();
                var awayPC = (await _penaltyCornerEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).Count();

                var homePen = (await _penaltyEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).Count();
                var awayPen = (await _penaltyEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).Count();

                // The name is null when the fixture has no tech-table ID or the ID is absent from
                // the member map; it becomes an empty string on the item.
                var adminName = f.TechTableAssociationMemberId.HasValue && allMembers.TryGetValue(f.TechTableAssociationMemberId.Value, out var adminM)
                    ? adminM.FullName : null;

                // The association member ID takes priority over the plain member ID. The name
                // comes from the member map, then from the fixture's stored full name, and is
                // otherwise empty.
                var homeUmpId = f.HomeUmpireAssociationMemberId ?? f.HomeUmpireMemberid;
                var homeUmpName = homeUmpId.HasValue && allMembers.TryGetValue(homeUmpId.Value, out var umpHomeM)
                    ? umpHomeM.FullName : (f.HomeUmpireFullname ?? string.Empty);

                var awayUmpId = f.AwayUmpireAssociationMemberId ?? f.AwayUmpireMemberid;
                var awayUmpName = awayUmpId.HasValue && allMembers.TryGetValue(awayUmpId.Value, out var umpAwayM)
                    ? umpAwayM.FullName : (f.AwayUmpireFullname ?? string.Empty);

                // The string fields are defaulted to empty so the search in ApplyFilterAndSort can
                // call ToLower without null checks; card colours 0, 1 and 2 map to yellow, green
                // and red, and other values count toward none.
                items.Add(new AdminFixtureItem
                {
                    Index = index++,
                    FederationFixtureId  = f.FederationFixtureId,
                    FixtureDateTime      = f.FixtureDateTime,
                    HomeLeagueName       = f.HomeLeagueName ?? string.Empty,
                    AwayLeagueName       = f.AwayLeagueName ?? string.Empty,
                    HomeAffiliateName    = f.HomeAffiliateName ?? string.Empty,
                    AwayAffiliateName    = f.AwayAffiliateName ?? string.Empty,
                    FederationFixtureLeagueName = f.FederationFixtureLeagueName ?? string.Empty,
                    FederationName       = f.FederationName ?? string.Empty,
                    Remarks              = f.Remarks ?? string.Empty,
                    FixtureStatusId      = f.FixtureStatusId,
                    FixtureStatus        = f.FixtureStatus ?? string.Empty,

                    // Live scores calculated from events
                    HomeScore            = homeGoalCount,
                    AwayScore            = awayGoalCount,

                    // Tech table person & umpires
                    TechTablePersonName  = adminName ?? string.Empty,
                    HomeUmpireMemberId   = homeUmpId,
                    AwayUmpireMemberId   = awayUmpId,
                    HomeUmpireName       = homeUmpName,
                    AwayUmpireName       = awayUmpName,

                    // True match cards
                    TotalYellowCards     = allCards.Count(c => c.CardColour == 0),
                    TotalGreenCards      = allCards.Count(c => c.CardColour == 1),
                    TotalRedCards        = allCards.Count(c => c.CardColour == 2),

                    // True match corners & penalties
                    HomePenaltyCorners   = homePC,
                    AwayPenaltyCorners   = awayPC,
                    HomePenalties        = homePen,
                    AwayPenalties        = awayPen
                });
            }

            // The filtered view is rebuilt before the summary collections, and its update is
            // posted to the main thread rather than awaited.
            _allFixtures = items;
            ApplyFilterAndSort();

            // Picks the five nearest fixtures from today onward, earliest first; these are the
            // same item objects as in _allFixtures.
            var upcomingList = items
                .Where(f => f.FixtureDateTime.Date >= DateTime.Today)
                .OrderBy(f => f.FixtureDateTime)
                .Take(5)
                .ToList();

            // The bound observable collections are changed only on the main thread, and each flag
            // is set after its collection is refilled.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                LeagueBreakdown.Clear();
                foreach (var item in leagueBreakdown)
                    LeagueBreakdown.Add(item);
                HasLeagueBreakdown = LeagueBreakdown.Count > 0;

                UpcomingFixtures.Clear();
                foreach (var fixture in upcomingList)
                    UpcomingFixtures.Add(fixture);
                HasUpcomingFixtures = UpcomingFixtures.Count > 0;
            });
        }
        catch (Exception ex)
        {
            // The error is only logged; the dashboard is then emptied so no partial results stay
            // visible.
            Console.WriteLine($"[TechTableLandingPageModel] Load error: {ex}");
            await ClearDashboardAsync();
        }
        finally
        {
            // This also runs on the early returns above, so every exit path re-enables refreshing.
            IsBusy = false;
        }
    }

    // ── Clear ──────────────────────────────────────────────────────────────────
    private async Task ClearDashboardAsync()
    {
        // The counters are reset on the calling thread, while bound collections and flags are
        // changed on the main thread below.
        TotalMatchesSat       = 0;
        CompletedMatchesCount = 0;
        UpcomingFixturesCount = 0;
        LeagueCount           = 0;
        _allFixtures          = new List<AdminFixtureItem>();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            LeagueBreakdown.Clear();
            HasLeagueBreakdown = false;
            UpcomingFixtures.Clear();
            HasUpcomingFixtures = false;
            // An empty collection is assigned directly instead of filtering the now-empty list,
            // and the setter raises both count flags.
            FilteredFixtures = new();
        });
    }

    // ── Filter and Sort Logic ───────────────────────────────────────────────
    private void ApplyFilterAndSort()
    {
        // The query is lazy; every filter below runs only when ToList materialises it.
        IEnumerable<AdminFixtureItem> filtered = _allFixtures;

        // Date range filter
        filtered = filtered.Where(f =>
            f.FixtureDateTime.Date >= FilterFromDate.Date &&
            f.FixtureDateTime.Date <= FilterToDate.Date);

        // Text search
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // The query and fields are lowercased for a substring match over five name fields, so
            // "north" matches "North Hockey" in any of them.
            var query = SearchText.ToLower();
            filtered = filtered.Where(f =>
                f.HomeLeagueName.ToLower().Contains(query) ||
                f.AwayLeagueName.ToLower().Contains(query) ||
                f.HomeAffiliateName.ToLower().Contains(query) ||
                f.AwayAffiliateName.ToLower().Contains(query) ||
                f.FederationFixtureLeagueName.ToLower().Contains(query));
        }

        // Status filter
        if (SelectedStatusFilterIndex > 0)
        {
            // Indexes 1 to 3 select the status text to match; 0 was skipped above as "All
            // Statuses".
            var statusFilter = FixtureStatusFilterOptions[SelectedStatusFilterIndex];
            filtered = filtered.Where(f =>
                string.Equals(f.FixtureStatus, statusFilter, StringComparison.OrdinalIgnoreCase));
        }

        // Sorting
        filtered = SelectedSortIndex switch
        {
            0 => filtered.OrderBy(f => f.FixtureDateTime),
            1 => filtered.OrderByDescending(f => f.FixtureDateTime),
            2 => filtered.OrderBy(f => f.FederationFixtureLeagueName),
            3 => filtered.OrderByDescending(f => f.FederationFixtureLeagueName),
            _ => filtered
        };

        // An unknown sort index keeps the incoming order. OrderBy is stable, so fixtures with
        // equal league names stay in newest-first load order.
        var list = filtered.ToList();

        // The update is posted without waiting, so FilteredFixtures changes after this method has
        // returned.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            int index = 0;
            // Index is written back onto the shared item objects, numbering 0, 1, 2 in display
            // order; items also shown in UpcomingFixtures carry these same numbers.
            var filteredList = list.Select(f => { f.Index = index++; return f; });
            FilteredFixtures = new ObservableCollection<AdminFixtureItem>(filteredList);
        });
    }

    /// <summary>
    /// The fixture matches when its tech-table member ID equals either the member's MemberId or
    /// FederationMemberV1Id; a fixture with no tech-table ID never matches.
    /// </summary>
    private static bool IsAssignedToTechTable(
        SqliteFederationFixture fixture,
        SqliteCurrentSeasonMember member)
    {
        var memberIds = new HashSet<int> { member.MemberId };
        if (member.FederationMemberV1Id.HasValue)
            memberIds.Add(member.FederationMemberV1Id.Value);

        return fixture.TechTableAssociationMemberId is int techTableMemberId &&
               memberIds.Contains(techTableMemberId);
    }

    /// <summary>
    /// Falls back from the fixture league name to the home league, then the away league, ignoring
    /// blank values, and finally to "Unknown League" so every fixture has a group key.
    /// </summary>
    private static string GetLeagueName(SqliteFederationFixture fixture)
    {
        if (!string.IsNullOrWhiteSpace(fixture.FederationFixtureLeagueName))
            return fixture.FederationFixtureLeagueName;

        if (!string.IsNullOrWhiteSpace(fixture.HomeLeagueName))
            return fixture.HomeLeagueName;

        if (!string.IsNullOrWhiteSpace(fixture.AwayLeagueName))
            return fixture.AwayLeagueName;

        return "Unknown League";
    }

    // ── INotifyPropertyChanged ────────────────────────────────────────────────
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters call this without
    /// arguments, and the dependent flags name their properties with nameof.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
