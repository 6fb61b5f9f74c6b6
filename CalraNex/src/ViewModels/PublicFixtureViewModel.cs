/*
 * Loads the current calendar season's federation fixtures into a cached list, then builds the
 * bound collection from that cache by date range, case-insensitive text search and a chosen sort.
 * LoadFixturesAsync fetches the season, its fixtures and the league names, and builds FixtureItem
 * rows ordered by date. It ends by calling ApplyFilterAndSort, and every change to the dates,
 * search text or sort index re-runs that method over the cache. Until a load succeeds the cache is
 * empty, so filtering yields an empty collection.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using CalraNex.ViewModels.AffiliateAdmin;
using WelvaDor.Data.Models.Sqlite;
using System.Linq;

namespace CalraNex.ViewModels
{
    public partial class PublicFixtureViewModel : ObservableObject
    {
        private readonly ISqliteFederationFixtureService _fixtureService;
        private readonly ISqliteCalendarSeasonService _calendarSeasonService;
        private readonly ISqliteLeagueService _leagueService;

        [ObservableProperty]
        private bool _isBusy;

        private DateTime _filterFromDate;
        public DateTime FilterFromDate
        {
            get => _filterFromDate;
            set { if (SetProperty(ref _filterFromDate, value)) ApplyFilterAndSort(); }
        }

        private DateTime _filterToDate;
        public DateTime FilterToDate
        {
            get => _filterToDate;
            set { if (SetProperty(ref _filterToDate, value)) ApplyFilterAndSort(); }
        }

        public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

        /// <summary>
        /// Holds every row from the last successful load and is replaced whole, never narrowed, so
        /// loosening a filter needs no reload.
        /// </summary>
        private List<FixtureItem> _allFixtures = new();

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
        private string _statusMessage = string.Empty;

        [ObservableProperty]
        private string _searchText = string.Empty;

        /// <summary>
        /// A value of -1 matches no sort case in ApplyFilterAndSort, so rows keep cache order,
        /// which is date ascending from the load.
        /// </summary>
        [ObservableProperty]
        private int _selectedSortIndex = -1;

        [ObservableProperty]
        private ObservableCollection<FixtureItem> _filteredFixtures = new();

        public PublicFixtureViewModel(ISqliteFederationFixtureService fixtureService, ISqliteCalendarSeasonService calendarSeasonService, ISqliteLeagueService leagueService)
        {
            _fixtureService = fixtureService;
            _calendarSeasonService = calendarSeasonService;
            _leagueService = leagueService;
            // The backing fields are set directly so the setters do not filter before data exists.
            // The default window opened on 15 Jan covers 15 Jan through 15 Apr.
            _filterFromDate = DateTime.Today;
            _filterToDate = DateTime.Today.AddMonths(3);
        }

        [RelayCommand]
        public async Task LoadFixturesAsync()
        {
            // A call made while a load is running returns at once rather than starting a second,
            // overlapping load.
            if (IsBusy) return;
            try
            {
                IsBusy = true;
                StatusMessage = string.Empty;
                var season = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
                if (season is null)
                {
                    StatusMessage = "No active calendar season found.";
                    return;
                }
                var fixtures = (await _fixtureService.GetFederationFixturesByCalendarSeasonAsync(season.CalendarSeasonId)).ToList();
                var leaguesList = await _leagueService.GetSqliteLeaguesAsync();
                // GroupBy keeps the first name for each LeagueId, so duplicate ids do not make
                // ToDictionary throw. A null name becomes empty.
                var leagues = leaguesList.GroupBy(l => l.LeagueId).ToDictionary(g => g.Key, g => g.First().LeagueName ?? string.Empty);

                int index = 0;
                // Index here follows date order, but ApplyFilterAndSort renumbers it for the
                // displayed order.
                _allFixtures = fixtures.OrderBy(f => f.FixtureDateTime).Select(f => new FixtureItem
                {
                    Index = index++,
                    FederationFixtureId = f.FederationFixtureId,
                    FixtureDateTime = f.FixtureDateTime,
                    HomeLeagueName = f.HomeLeagueName ?? string.Empty,
                    AwayLeagueName = f.AwayLeagueName ?? string.Empty,
                    HomeAffiliateName = f.HomeAffiliateName ?? string.Empty,
                    AwayAffiliateName = f.AwayAffiliateName ?? string.Empty,
                    LeagueName = f.HomeLeagueId is not null ? leagues.GetValueOrDefault(f.HomeLeagueId.Value, string.Empty) : string.Empty,
                    FederationFixtureLeagueName = f.FederationFixtureLeagueName ?? string.Empty,
                    FederationName = f.FederationName ?? string.Empty,
                    Remarks = f.Remarks ?? string.Empty,
                }).ToList();
                ApplyFilterAndSort();
            }
            catch (Exception ex)
            {
                // On failure the cache and FilteredFixtures keep the results of the previous load.
                StatusMessage = $"Error loading fixtures: {ex.Message}";
                System.Console.WriteLine($"[PublicFixtureViewModel] {ex.Message}");
            }
            finally
            {
                // This also runs on the early return when no season is found, so IsBusy never
                // stays set.
                IsBusy = false;
            }
        }

        partial void OnSearchTextChanged(string value) => ApplyFilterAndSort();
        partial void OnSelectedSortIndexChanged(int value) => ApplyFilterAndSort();

        private void ApplyFilterAndSort()
        {
            // Only the date parts are compared, so both bounds include whole days at any time of
            // day. If the From date is later than the To date, no row matches.
            var filtered = _allFixtures.Where(f => f.FixtureDateTime.Date >= FilterFromDate.Date && f.FixtureDateTime.Date <= FilterToDate.Date);
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Matching is a lowercase substring test on five name fields. FederationName and
                // Remarks are not searched.
                var searchLower = SearchText.ToLower();
                filtered = filtered.Where(f => f.HomeLeagueName.ToLower().Contains(searchLower) || f.AwayLeagueName.ToLower().Contains(searchLower) || f.HomeAffiliateName.ToLower().Contains(searchLower) || f.AwayAffiliateName.ToLower().Contains(searchLower) || f.LeagueName.ToLower().Contains(searchLower));
            }
            // Index 0 sorts by date ascending and 1 by date descending. Index 2 sorts by home
            // league name ascending and 3 descending.
            filtered = SelectedSortIndex switch { 0 => filtered.OrderBy(f => f.FixtureDateTime), 1 => filtered.OrderByDescending(f => f.FixtureDateTime), 2 => filtered.OrderBy(f => f.HomeLeagueName), 3 => filtered.OrderByDescending(f => f.HomeLeagueName), _ => filtered };
            int index = 0;
            // Index is rewritten on the cached FixtureItem objects themselves, giving positions 0,
            // 1, 2… in the shown order.
            FilteredFixtures = new ObservableCollection<FixtureItem>(filtered.Select(f => { f.Index = index++; return f; }));
        }
    }
}
