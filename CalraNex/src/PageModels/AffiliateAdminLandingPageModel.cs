/*
 * Builds a dashboard for affiliate admins from local SQLite services: the admin's affiliates,
 * their current-season members grouped by race, and per-league fixture counts inside a date
 * window. The constructor starts a dashboard load, and each sync-completed message runs it again
 * on the main thread. LoadDashboardAsync sets the affiliate name, the affiliate id list and the
 * member figures, then calls LoadSummaryAsync, which relies on that id list to pick the admin's
 * leagues. IsBusy is true only during a dashboard load and disables the refresh and summary
 * commands meanwhile.
 */
using CalraNex.Messages;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CalraNex.Models;
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.PageModels;

public class AffiliateAdminLandingPageModel : INotifyPropertyChanged
{
    private readonly ISqliteCurrentSeasonMemberService _currentSeasonMemberService;
    private readonly ISqliteAffiliateAdminService _affiliateAdminService;
    private readonly ISqliteCalendarSeasonService _calendarSeasonService;
    private readonly ISqliteFederationFixtureService _sqliteFederationFixtureService;
    private readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;

    private int _totalMemberCount;
    private string _affiliateName = string.Empty;
    private bool _isBusy;
    private bool _hasFixtureSummaries;
    /// <summary>
    /// The default window runs from the first of the current month to today, so on the 17th it
    /// covers days 1 to 17.
    /// </summary>
    private DateTime _dateFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime _dateTo = DateTime.Today;
    /// <summary>
    /// Shared between the two loaders: LoadDashboardAsync fills it and LoadSummaryAsync reads it.
    /// While it is empty the summary returns without doing anything.
    /// </summary>
    private List<int> _affiliateIds = new();

    public ObservableCollection<RaceCount> RaceCounts { get; } = new();
    public ObservableCollection<FixtureSummaryItem> FixtureSummaries { get; } = new();

    public ICommand RefreshCommand { get; }
    public ICommand NavigateToMembersCommand { get; }
    public ICommand NavigateToTeamsCommand { get; }
    public ICommand LoadSummaryCommand { get; }

    public int TotalMemberCount
    {
        get => _totalMemberCount;
        private set
        {
            _totalMemberCount = value;
            OnPropertyChanged(nameof(TotalMemberCount));
        }
    }

    public string AffiliateName
    {
        get => _affiliateName;
        private set
        {
            _affiliateName = value;
            OnPropertyChanged(nameof(AffiliateName));
        }
    }

    public bool IsBusy
    {
        get => _isBusy;
        // ChangeCanExecute makes both commands re-check their !IsBusy predicate. LoadSummaryAsync
        // never sets IsBusy, so running the summary command on its own leaves both commands
        // enabled.
        private set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
            (RefreshCommand as Command)?.ChangeCanExecute();
            (LoadSummaryCommand as Command)?.ChangeCanExecute();
        }
    }

    public DateTime DateFrom
    {
        get => _dateFrom;
        // Changing the date does not reload anything; the summary picks up the new range only when
        // LoadSummaryCommand runs.
        set { _dateFrom = value; OnPropertyChanged(nameof(DateFrom)); }
    }

    public DateTime DateTo
    {
        get => _dateTo;
        set { _dateTo = value; OnPropertyChanged(nameof(DateTo)); }
    }

    public bool HasFixtureSummaries
    {
        get => _hasFixtureSummaries;
        private set { _hasFixtureSummaries = value; OnPropertyChanged(nameof(HasFixtureSummaries)); }
    }

    public AffiliateAdminLandingPageModel(
        ISqliteCurrentSeasonMemberService currentSeasonMemberService,
        ISqliteAffiliateAdminService affiliateAdminService,
        ISqliteCalendarSeasonService calendarSeasonService,
        ISqliteFederationFixtureService sqliteFederationFixtureService,
        ISqliteAffiliateLeagueService sqliteAffiliateLeagueService)
    {
        _currentSeasonMemberService = currentSeasonMemberService;
        _affiliateAdminService = affiliateAdminService;
        _calendarSeasonService = calendarSeasonService;
        _sqliteFederationFixtureService = sqliteFederationFixtureService;
        _sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;

        // The task is discarded because LoadDashboardAsync catches and logs its own exceptions.
        RefreshCommand = new Command(() => _ = LoadDashboardAsync(), () => !IsBusy);

        NavigateToMembersCommand = new Command(async () =>
        {
            await Shell.Current.GoToAsync("affiliateadminMembers");
        });

        NavigateToTeamsCommand = new Command(async () =>
        {
            // The leading "//" makes this an absolute Shell route, unlike the relative members
            // route above.
            await Shell.Current.GoToAsync("//affiliateleagues");
        });

        LoadSummaryCommand = new Command(() => _ = LoadSummaryAsync(), () => !IsBusy);

        // Registration is held weakly by the default messenger. Each sync completion reloads the
        // whole dashboard, including the summary.
        WeakReferenceMessenger.Default.Register<SyncCompletedMessage>(this, async (r, m) =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () => await LoadDashboardAsync());
        });

        // The load is not awaited, so the page binds to empty values and fills in as the data
        // arrives.
        _ = LoadDashboardAsync();
    }

    private async Task LoadDashboardAsync()
    {
        IsBusy = true;
        try
        {
            // Step 1 — SQLite: get affiliate admin record
            var adminAffiliates = (await _affiliateAdminService.GetSqliteAdminAffiliatesByUserAsync()).ToList();
            Console.WriteLine($"[Dashboard] Admin affiliates loaded: {adminAffiliates.Count}");

            // An early return keeps whatever values are already shown, and the finally block still
            // clears IsBusy.
            if (adminAffiliates.Count == 0)
            {
                Console.WriteLine("[Dashboard] No affiliate admin records found in SQLite — sync may not have run yet.");
                return;
            }

            // Only the first record supplies the displayed name, but the ids of every record are
            // kept for filtering.
            AffiliateName = adminAffiliates[0].AdminAffiliateName;
            _affiliateIds = adminAffiliates.Select(a => a.AssociationFederationAffiliateId).ToList();
            Console.WriteLine($"[Dashboard] Affiliate IDs: {string.Join(", ", _affiliateIds)}");

            // Step 2 — SQLite: get current season members for those affiliates
            var members = (await _currentSeasonMemberService.GetSqliteCurrentSeasonMembersAsync(_affiliateIds)).ToList();
            Console.WriteLine($"[Dashboard] Members loaded: {members.Count}");

            TotalMemberCount = members.Count;

            // Members with a null race fall under "Unknown". For example, races null, "A", "A"
            // give ("A", 2) and then ("Unknown", 1) after the key sort.
            var raceCounts = members
                .GroupBy(m => m.Race ?? "Unknown")
                .OrderBy(g => g.Key)
                .Select(g => new RaceCount { Race = g.Key, Count = g.Count() })
                .ToList();

            // Step 3 — populate race counts on main thread
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                RaceCounts.Clear();
                foreach (var item in raceCounts)
                    RaceCounts.Add(item);
            });

            await LoadSummaryAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Dashboard] Error loading affiliate admin dashboard: {ex.Message}");
            Console.WriteLine($"[Dashboard] Stack trace: {ex.StackTrace}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task LoadSummaryAsync()
    {
        try
        {
            var season = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
            // Leaving here, or at the empty-league check below, keeps the fixture summaries from
            // the previous run.
            if (season == null || _affiliateIds.Count == 0) return;

            var allLeagues = await _sqliteAffiliateLeagueService.GetAllSqliteAffiliateLeaguesAsync();

            // ToDictionary throws on a duplicate AffiliateLeagueV1Id. The catch below then logs
            // it, and no summary is built.
            var adminLeagues = allLeagues
                .Where(l => _affiliateIds.Contains(l.AssociationFederationAffiliateId))
                .ToDictionary(l => l.AffiliateLeagueV1Id);

            if (adminLeagues.Count == 0) return;

            var allFixtures = await _sqliteFederationFixtureService.GetFederationFixturesByCalendarSeasonAsync(season.CalendarSeasonId);
            // Only the calendar dates are compared and both ends are inclusive, so a fixture late
            // on DateTo still counts.
            var filtered = allFixtures
                .Where(f => f.FixtureDateTime.Date >= DateFrom.Date && f.FixtureDateTime.Date <= DateTo.Date)
                .ToList();

            // Count fixtures per admin-affiliate league (home or away match)
            var counts = new Dictionary<int, int>();
            // Each side is checked on its own. A fixture between two admin leagues adds 1 to each,
            // and one whose home and away ids are the same admin league adds 2 to that league.
            foreach (var fixture in filtered)
            {
                if (adminLeagues.TryGetValue(fixture.AffiliateLeagueId_Home, out _))
                    counts[fixture.AffiliateLeagueId_Home] = counts.GetValueOrDefault(fixture.AffiliateLeagueId_Home) + 1;
                if (adminLeagues.TryGetValue(fixture.AffiliateLeagueId_Away, out _))
                    counts[fixture.AffiliateLeagueId_Away] = counts.GetValueOrDefault(fixture.AffiliateLeagueId_Away) + 1;
            }

            var summaries = counts
                .Select(kvp => new FixtureSummaryItem
                {
                    LeagueName = adminLeagues[kvp.Key].AffiliateLeagueName,
                    GenderLabel = adminLeagues[kvp.Key].GenderId switch { 1 => "Female", 2 => "Male", _ => "Unknown" },
                    MatchCount = kvp.Value
                })
                .OrderBy(s => s.GenderLabel)
                .ThenBy(s => s.LeagueName)
                .ToList();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                FixtureSummaries.Clear();
                foreach (var s in summaries)
                    FixtureSummaries.Add(s);
                // Set inside the same main-thread block so the flag always matches the collection
                // just filled.
                HasFixtureSummaries = FixtureSummaries.Count > 0;
            });
        }
        catch (Exception ex)
        {
            // Failures are only logged, and the collections keep their previous contents.
            Console.WriteLine($"[Dashboard] Error loading fixture summary: {ex.Message}");
        }
    }

    /// <summary>
    /// This awaitable entry point does not check IsBusy, so it can overlap a load already running.
    /// </summary>
    public Task RefreshAsync() => LoadDashboardAsync();

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
