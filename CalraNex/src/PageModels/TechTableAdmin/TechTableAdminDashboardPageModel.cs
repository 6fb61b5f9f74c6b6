/*
 * Builds a read-only dashboard for the current calendar season from local SQLite services: member
 * totals with gender and race breakdowns, official and league counts, fixture counts and a
 * per-member card tally limited to a date window. LoadAsync is the single path that fills every
 * displayed value, and it runs from the constructor, from both commands and after each
 * SyncCompletedMessage. Scalar results are raised through PropertyChanged, while the two
 * observable collections are cleared and refilled on the main thread. IsBusy brackets each load
 * and disables both load commands while it is true.
 */
using CommunityToolkit.Mvvm.Messaging;
using CalraNex.Messages;
using CalraNex.Models;
using WelvaDor.Data.Services.Sqlite.Interface;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace CalraNex.PageModels.TechTableAdmin;

public class TechTableAdminDashboardPageModel : INotifyPropertyChanged
{
    /// <summary>
    /// Injected services hold no state here; LoadAsync is the only member that queries them.
    /// </summary>
    private readonly ISqliteAllCurrentSeasonMemberService _allMemberService;
    private readonly ISqliteFederationOfficialService _officialsService;
    private readonly ISqliteCalendarSeasonService _calendarSeasonService;
    private readonly ISqliteAffiliateLeagueService _affiliateLeagueService;
    private readonly ISqliteFederationFixtureService _fixtureService;
    private readonly ISqliteFixtureCardEventService _cardEventService;

    private bool _isBusy;
    private string _currentSeasonName = "—";
    private int _totalMembers;
    private int _maleMembers;
    private int _femaleMembers;
    private int _officialsCount;
    private int _teamsCount;
    private int _fixturesCount;
    private int _upcomingFixturesCount;
    private bool _hasCardData;
    /// <summary>
    /// The card window defaults to the 31 calendar days from thirty days ago up to today inclusive.
    /// The bound start and end dates can be changed, and FilterCardsCommand then reloads using
    /// them.
    /// </summary>
    private DateTime _cardStartDate = DateTime.Today.AddDays(-30);
    private DateTime _cardEndDate = DateTime.Today;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ICommand RefreshCommand { get; }
    public ICommand FilterCardsCommand { get; }
    public ICommand NavigateToFixturesCommand { get; }

    public ObservableCollection<RaceCount> RaceCounts { get; } = new();
    public ObservableCollection<MemberCardSummary> MemberCardSummaries { get; } = new();

    /// <summary>
    /// The casts to Command require both load commands to be Command instances, and they must be
    /// assigned before IsBusy is first set. The constructor keeps that order by creating the
    /// commands before it starts the first load.
    /// </summary>
    public bool IsBusy { get => _isBusy; private set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); ((Command)RefreshCommand).ChangeCanExecute(); ((Command)FilterCardsCommand).ChangeCanExecute(); } }
    public string CurrentSeasonName { get => _currentSeasonName; private set { _currentSeasonName = value; OnPropertyChanged(nameof(CurrentSeasonName)); } }
    public int TotalMembers { get => _totalMembers; private set { _totalMembers = value; OnPropertyChanged(nameof(TotalMembers)); } }
    public int MaleMembers { get => _maleMembers; private set { _maleMembers = value; OnPropertyChanged(nameof(MaleMembers)); } }
    public int FemaleMembers { get => _femaleMembers; private set { _femaleMembers = value; OnPropertyChanged(nameof(FemaleMembers)); } }
    public int OfficialsCount { get => _officialsCount; private set { _officialsCount = value; OnPropertyChanged(nameof(OfficialsCount)); } }
    public int TeamsCount { get => _teamsCount; private set { _teamsCount = value; OnPropertyChanged(nameof(TeamsCount)); } }
    public int FixturesCount { get => _fixturesCount; private set { _fixturesCount = value; OnPropertyChanged(nameof(FixturesCount)); } }
    public int UpcomingFixturesCount { get => _upcomingFixturesCount; private set { _upcomingFixturesCount = value; OnPropertyChanged(nameof(UpcomingFixturesCount)); } }
    public DateTime CardStartDate { get => _cardStartDate; set { _cardStartDate = value; OnPropertyChanged(nameof(CardStartDate)); } }
    public DateTime CardEndDate { get => _cardEndDate; set { _cardEndDate = value; OnPropertyChanged(nameof(CardEndDate)); } }
    public bool HasCardData { get => _hasCardData; private set { _hasCardData = value; OnPropertyChanged(nameof(HasCardData)); } }

    public TechTableAdminDashboardPageModel(
        ISqliteAllCurrentSeasonMemberService allMemberService,
        ISqliteFederationOfficialService officialsService,
        ISqliteCalendarSeasonService calendarSeasonService,
        ISqliteAffiliateLeagueService affiliateLeagueService,
        ISqliteFederationFixtureService fixtureService,
        ISqliteFixtureCardEventService cardEventService)
    {
        _allMemberService = allMemberService;
        _officialsService = officialsService;
        _calendarSeasonService = calendarSeasonService;
        _affiliateLeagueService = affiliateLeagueService;
        _fixtureService = fixtureService;
        _cardEventService = cardEventService;

        // Both commands start LoadAsync and discard its task, so failures surface only through the
        // catch inside LoadAsync.
        RefreshCommand = new Command(() => LoadAsync(), () => !IsBusy);
        FilterCardsCommand = new Command(() => LoadAsync(), () => !IsBusy);

        NavigateToFixturesCommand = new Command(async () =>
            await Shell.Current.GoToAsync("sharedfixturesfixturepage"));

        // Each completed sync triggers a full reload on the main thread. The weak registration
        // lets the messenger avoid keeping this page model alive.
        WeakReferenceMessenger.Default.Register<SyncCompletedMessage>(this, async (r, m) =>
            await MainThread.InvokeOnMainThreadAsync(async () => await LoadAsync()));

        // The first load starts without being awaited, so the constructor returns while the
        // queries are still running.
        LoadAsync();
    }

    /// <summary>
    /// Later sections depend on the season found first: without a current season, fixture and card
    /// figures are skipped and keep whatever values they last had. Any exception stops the
    /// remaining steps, leaves the values already set in place, is logged, and still clears IsBusy.
    /// </summary>
    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            var season = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
            CurrentSeasonName = season?.Name ?? "—";

            // Members
            var allMembers = (await _allMemberService.GetAllMembersAsync()).ToList();
            TotalMembers = allMembers.Count;
            // Only GenderId 2 and 1 feed the male and female counts. Members with any other value
            // appear in TotalMembers alone, so the two counts may not add up to the total.
            MaleMembers = allMembers.Count(m => m.GenderId == 2);
            FemaleMembers = allMembers.Count(m => m.GenderId == 1);

            // Race breakdown
            var raceCounts = allMembers
                .GroupBy(m => m.Race ?? "Unknown")
                .OrderBy(g => g.Key)
                .Select(g => new RaceCount { Race = g.Key, Count = g.Count() })
                .ToList();
            // RaceCounts is replaced on the main thread because collection changes reach bound UI,
            // and a null Race is grouped as "Unknown".
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                RaceCounts.Clear();
                foreach (var r in raceCounts) RaceCounts.Add(r);
            });

            // Officials
            var officials = await _officialsService.GetSqliteFederationOfficialsAsync();
            // A null officials result shows as zero rather than failing.
            OfficialsCount = officials?.Count() ?? 0;

            // Teams
            var leagues = await _affiliateLeagueService.GetAllSqliteAffiliateLeaguesAsync();
            TeamsCount = leagues.Count();

            // Fixtures
            if (season != null)
            {
                // Upcoming counts fixtures dated today or later by date part, so a fixture earlier
                // today still counts. Only fixtures whose date falls inside the card window, with
                // both ends inclusive, supply the ids used to filter the season's card events.
                var fixtures = (await _fixtureService.GetFederationFixturesByCalendarSeasonAsync(season.CalendarSeasonId)).ToList();
                FixturesCount = fixtures.Count;
                UpcomingFixturesCount = fixtures.Count(f => f.FixtureDateTime.Date >= DateTime.Today);

                // Cards
                var fixtureIdsInRange = fixtures
                    .Where(f => f.FixtureDateTime.Date >= CardStartDate.Date && f.FixtureDateTime.Date <= CardEndDate.Date)
                    .Select(f => f.FederationFixtureId)
                    .ToHashSet();

                var allCards = (await _cardEventService.GetByCalendarSeasonAsync(season.CalendarSeasonId))
                    .Where(c => fixtureIdsInRange.Contains(c.FederationFixtureId))
                    .ToList();

                // Cards are grouped per FixtureMemberId, and the first event in each group
                // supplies MemberId and the name. Rows are ordered by TotalCards descending, with
                // ties broken by name.
                var summaries = allCards
                    .GroupBy(c => c.FixtureMemberId)
                    .Select(g =>
                    {
                        var first = g.First();
                        // The name comes from MemberFullname when present, else from first name
                        // plus surname trimmed. For example, "Ana" with a blank surname gives
                        // "Ana", and if everything is blank the row reads "Member 17" for
                        // FixtureMemberId 17.
                        var name = !string.IsNullOrWhiteSpace(first.MemberFullname)
                            ? first.MemberFullname
                            : $"{first.MemberName} {first.MemberSurname}".Trim();
                        // Only colour codes 0, 1 and 2 are counted, so events with any other code
                        // are left out of every total.
                        return new MemberCardSummary
                        {
                            MemberId = first.MemberId,
                            MemberName = string.IsNullOrWhiteSpace(name) ? $"Member {first.FixtureMemberId}" : name,
                            YellowCards = g.Count(c => c.CardColour == 0),
                            GreenCards = g.Count(c => c.CardColour == 1),
                            RedCards = g.Count(c => c.CardColour == 2)
                        };
                    })
                    .OrderByDescending(s => s.TotalCards)
                    .ThenBy(s => s.MemberName)
                    .ToList();

                // HasCardData is set after the refill, so it shows whether the current window
                // produced any rows.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    MemberCardSummaries.Clear();
                    foreach (var s in summaries) MemberCardSummaries.Add(s);
                    HasCardData = MemberCardSummaries.Count > 0;
                });
            }
        }
        catch (Exception ex)
        {
            // Errors are written to the console only; the dashboard keeps its partially updated
            // values.
            Console.WriteLine($"[TechTableAdminDashboard] Load error: {ex.Message}");
        }
        finally
        {
            // Resetting here re-enables both load commands even after a failed load.
            IsBusy = false;
        }
    }

    private void OnPropertyChanged(string name)
    {
        // Every setter raises this event unconditionally, even when the new value equals the old
        // one.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
