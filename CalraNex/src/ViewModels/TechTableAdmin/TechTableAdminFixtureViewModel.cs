/*
 * Builds the admin list of fixtures for the current or latest calendar season from the local
 * SQLite store. It also records umpire assignments and new fixtures locally, then tries to push
 * them to the server when online. LoadFixturesAsync reads fixtures, leagues, members and each
 * fixture's event records into AdminFixtureItem rows held in _allFixtures. ApplyFilterAndSort
 * rebuilds FilteredFixtures from those rows whenever the date, search, status or sort setting
 * changes. SaveOfficialsAsync and InsertFixtureAsync both write locally and log an
 * SqliteEntityUpdate entry before any server sync, so a failed sync leaves the local write in
 * place.
 */
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using System.Collections.ObjectModel;

namespace CalraNex.ViewModels.TechTableAdmin;

public partial class TechTableAdminFixtureViewModel : ObservableObject
{
    private readonly ISqliteFederationFixtureService _sqliteFederationFixtureService;
    private readonly ISqlServerFederationFixtureService _sqlServerFederationFixtureService;
    private readonly ISqliteCalendarSeasonService _calendarSeasonService;
    private readonly ISqliteLeagueService _leagueService;
    private readonly ISqliteAffiliateLeagueService _affiliateLeagueService;
    private readonly ISqliteAssociationFederationAffiliateService _affiliateService;
    private readonly ISqliteFederationVenueService _venueService;
    private readonly ISqliteFixtureGoalEventService _goalEventService;
    private readonly ISqliteFixtureCardEventService _cardEventService;
    private readonly ISqliteFixturePenaltyCornerEventService _penaltyCornerEventService;
    private readonly ISqliteFixturePenaltyEventService _penaltyEventService;
    private readonly ISqliteAllCurrentSeasonMemberService _allCurrentSeasonMemberService;
    private readonly ISqliteFederationOfficialService _federationOfficialService;
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
    private readonly ISqliteMemberRoleService _sqliteMemberRoleService;
    private readonly ISqlServerMemberRoleService _sqlServerMemberRoleService;
    private readonly MapperService _mapperService;
    private readonly IAlertService _alertService;

    // ── Observable Properties ─────────────────────────────────────────────

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// Cleared together with IsBusy at the end of every LoadFixturesAsync run that passes the busy
    /// guard, so a refresh indicator bound to it stops even when loading fails.
    /// </summary>
    [ObservableProperty]
    private bool _isRefreshing;

    /// <summary>
    /// Only the Date part of these values is compared in ApplyFilterAndSort, so both bounds cover
    /// whole days.
    /// </summary>
    private DateTime _filterFromDate;
    private DateTime _filterToDate;

    /// <summary>
    /// Setting either date re-filters at once. The constructor sets both, which runs
    /// ApplyFilterAndSort over the still-empty _allFixtures and yields an empty FilteredFixtures.
    /// </summary>
    public DateTime FilterFromDate
    {
        get => _filterFromDate;
        set { SetProperty(ref _filterFromDate, value); ApplyFilterAndSort(); }
    }

    public DateTime FilterToDate
    {
        get => _filterToDate;
        set { SetProperty(ref _filterToDate, value); ApplyFilterAndSort(); }
    }

    /// <summary>
    /// Index into FixtureStatusFilterOptions: 0 keeps every status, and 1 to 4 select the matching
    /// Is… flag in ApplyFilterAndSort.
    /// </summary>
    [ObservableProperty]
    private int _selectedStatusFilterIndex;

    /// <summary>
    /// The order of these labels must match the status switch in ApplyFilterAndSort, because the
    /// selected index, not the text, picks the filter.
    /// </summary>
    public static readonly string[] FixtureStatusFilterOptions =
        ["All Statuses", "Pending", "In Progress", "Signed Off", "Forfeit / Walkover"];

    /// <summary>
    /// Has no setter of its own; the NotifyPropertyChangedFor attribute on _statusMessage raises
    /// its change event whenever StatusMessage changes.
    /// </summary>
    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    /// <summary>
    /// Full, unfiltered result of the last successful load, in newest-first order. FilteredFixtures
    /// is always rebuilt from this list, so relaxing a filter brings hidden rows back.
    /// </summary>
    private List<AdminFixtureItem> _allFixtures = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>
    /// Defaults to 1, newest fixture first, which matches the order in which LoadFixturesAsync
    /// builds the rows.
    /// </summary>
    [ObservableProperty]
    private int _selectedSortIndex = 1;

    /// <summary>
    /// Replaced with a new collection on each filter pass, so bindings update through this
    /// property's change event; ForceRefreshFixtureRow is the only place that edits it in place.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<AdminFixtureItem> _filteredFixtures = [];

    // ── Constructor ───────────────────────────────────────────────────────

    public TechTableAdminFixtureViewModel(
        ISqliteFederationFixtureService sqliteFederationFixtureService,
        ISqlServerFederationFixtureService sqlServerFederationFixtureService,
        ISqliteCalendarSeasonService calendarSeasonService,
        ISqliteLeagueService leagueService,
        ISqliteAffiliateLeagueService affiliateLeagueService,
        ISqliteAssociationFederationAffiliateService affiliateService,
        ISqliteFederationVenueService venueService,
        ISqliteFixtureGoalEventService goalEventService,
        ISqliteFixtureCardEventService cardEventService,
        ISqliteFixturePenaltyCornerEventService penaltyCornerEventService,
        ISqliteFixturePenaltyEventService penaltyEventService,
        ISqliteAllCurrentSeasonMemberService allCurrentSeasonMemberService,
        ISqliteFederationOfficialService federationOfficialService,
        IDataSyncUpService dataSyncUpService,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        ISqliteMemberRoleService sqliteMemberRoleService,
        ISqlServerMemberRoleService sqlServerMemberRoleService,
        MapperService mapperService,
        IAlertService alertService)
    {
        _sqliteFederationFixtureService   = sqliteFederationFixtureService;
        _sqlServerFederationFixtureService = sqlServerFederationFixtureService;
        _calendarSeasonService            = calendarSeasonService;
        _leagueService                    = leagueService;
        _affiliateLeagueService           = affiliateLeagueService;
        _affiliateService                 = affiliateService;
        _venueService                     = venueService;
        _goalEventService                 = goalEventService;
        _cardEventService                 = cardEventService;
        _penaltyCornerEventService        = penaltyCornerEventService;
        _penaltyEventService              = penaltyEventService;
        _allCurrentSeasonMemberService    = allCurrentSeasonMemberService;
        _federationOfficialService        = federationOfficialService;
        _dataSyncUpService                = dataSyncUpService;
        _sqliteEntityUpdateService        = sqliteEntityUpdateService;
        _sqliteMemberRoleService          = sqliteMemberRoleService;
        _sqlServerMemberRoleService       = sqlServerMemberRoleService;
        _mapperService                    = mapperService;
        _alertService                     = alertService;

        // The default window is thirty days either side of today; both assignments go through the
        // setters, so each triggers a filter pass.
        FilterFromDate = DateTime.Today.AddDays(-30);
        FilterToDate   = DateTime.Today.AddDays(30);
    }

    // ── Commands ──────────────────────────────────────────────────────────

    [RelayCommand]
    public async Task LoadFixturesAsync()
    {
        // A second call while a load is running, such as a refresh, returns at once and leaves the
        // current list untouched.
        if (IsBusy) return;
        try
        {
            IsBusy = true;
            StatusMessage = string.Empty;

            // SaveOfficialsAsync resolves the season the same way, so it can find any fixture
            // listed here.
            var currentSeason = await _calendarSeasonService.GetCurrentOrLatestCalendarSeasonFromSqliteAsync();

            // With no season, the previous _allFixtures and FilteredFixtures stay as they were;
            // only the message changes, and the finally block still clears both busy flags.
            if (currentSeason is null)
            {
                StatusMessage = "No active calendar season found.";
                return;
            }

            // Load fixtures for current season
            var fixtures = (await _sqliteFederationFixtureService.GetFederationFixturesByCalendarSeasonAsync(currentSeason.CalendarSeasonId)).ToList();

            // Build league lookup dictionary
            var leaguesRaw = await _leagueService.GetSqliteLeaguesFromSqliteAsync();
            // Grouping by LeagueId and keeping the first name stops ToDictionary failing when the
            // league list carries the same id more than once.
            var leagues = leaguesRaw.GroupBy(l => l.LeagueId).ToDictionary(g => g.Key, g => g.First().LeagueName ?? string.Empty);

            // Build member lookup dictionary for tech table persons and umpires
            var membersRaw = await _allCurrentSeasonMemberService.GetAllMembersAsync();
            // Keyed by MemberId so the tech table person and umpire ids resolve to FullName inside
            // the fixture loop without a scan.
            var allMembers = membersRaw.ToDictionary(m => m.MemberId);

            var items = new List<AdminFixtureItem>();
            // Provisional row number in load order; ApplyFilterAndSort later renumbers rows by
            // their position in the filtered view.
            int index = 0;

            // Rows are built newest first. Each fixture costs eight awaited queries run one after
            // another, home and away for goals, cards, penalty corners and penalties, so fifty
            // fixtures mean four hundred lookups. The boolean argument selects the side, true for
            // the home variables and false for the away ones.
            foreach (var f in fixtures.OrderByDescending(f => f.FixtureDateTime))
            {
                // Get event counts
                var homeGoals = (await _goalEventService.GetByFixtureAsync(f.FederationFixtureId, true)).Count();
                // Scores are not read from the fixture; each side's score is the count of its goal
                // event records.
                var awayGoals = (await _goalEventService.GetByFixtureAsync(f.FederationFixtureId, false)).Count();

                var homeCards = (await _cardEventService.GetByFixtureAsync(f.FederationFixtureId, true)).ToList();
                var awayCards = (await _cardEventService.GetByFixtureAsync(f.FederationFixtureId, false)).ToList();
                // Both sides' cards are pooled because the row only holds match-wide totals per
                // card colour.
                var allCards  = homeCards.Concat(awayCards).ToList();

                var homePenaltyCorners = (await _penaltyCornerEventService.GetByFixtureAsync(f.FederationFixtureId, true)).Count();
                var awayPenaltyCorners = (await _penaltyCornerEventService.GetByFixtureAsync(f.FederationFixtureId, false)).Count();

                var homePenalties = (await _penaltyEventService.GetByFixtureAsync(f.FederationFixtureId, true)).Count();
                var awayPenalties = (await _penaltyEventService.GetByFixtureAsync(f.FederationFixtureId, false)).Count();

                // Get tech table person name from TechTableAssociationMemberId
                var personName = f.TechTableAssociationMemberId.HasValue && allMembers.TryGetValue(f.TechTableAssociationMemberId.Value, out var m1)
                    ? m1.FullName
                    : null;

                // Get umpire names from member IDs
                var homeUmpireId = f.HomeUmpireAssociationMemberId ?? f.HomeUmpireMemberid;
                // The association member id wins, and the other id field is used only when it is
                // null. SaveOfficialsAsync writes the same value to both, so either source yields
                // the same id.
                var awayUmpireId = f.AwayUmpireAssociationMemberId ?? f.AwayUmpireMemberid;

                // The name falls back to the one stored on the fixture when the id is null or not
                // among current season members, and then to an empty string. For example, id 42
                // with no matching member shows the fixture's stored home umpire name.
                var homeUmpireName = homeUmpireId.HasValue && allMembers.TryGetValue(homeUmpireId.Value, out var m2)
                    ? m2.FullName
                    : f.HomeUmpireFullname ?? string.Empty;

                var awayUmpireName = awayUmpireId.HasValue && allMembers.TryGetValue(awayUmpireId.Value, out var m3)
                    ? m3.FullName
                    : f.AwayUmpireFullname ?? string.Empty;

                // Every string is coalesced to empty so the search in ApplyFilterAndSort can call
                // ToLower without null checks. LeagueName is empty when HomeLeagueId is null or
                // unknown. Cards with CardColour 0, 1 and 2 are counted into the yellow, green and
                // red totals.
                items.Add(new AdminFixtureItem
                {
                    Index                    = index++,
                    FederationFixtureId      = f.FederationFixtureId,
                    FixtureDateTime          = f.FixtureDateTime,

                    HomeLeagueName           = f.HomeLeagueName ?? string.Empty,
                    AwayLeagueName           = f.AwayLeagueName ?? string.Empty,
                    HomeAffiliateName        = f.HomeAffiliateName ?? string.Empty,
                    AwayAffiliateName        = f.AwayAffiliateName ?? string.Empty,

                    LeagueName               = f.HomeLeagueId.HasValue
                                                ? leagues.GetValueOrDefault(f.HomeLeagueId.Value, string.Empty)
                                                : string.Empty,
                    FederationFixtureLeagueName = f.FederationFixtureLeagueName ?? string.Empty,

                    FederationName           = f.FederationName ?? string.Empty,
                    Remarks                  = f.Remarks ?? string.Empty,
                    FixtureStatus            = f.FixtureStatus ?? string.Empty,
                    FixtureStatusId          = f.FixtureStatusId,

                    HomeScore                = homeGoals,
                    AwayScore                = awayGoals,
                    TechTablePersonName      = personName ?? string.Empty,

                    HomeUmpireMemberId       = homeUmpireId,
                    AwayUmpireMemberId       = awayUmpireId,
                    HomeUmpireName           = homeUmpireName,
                    AwayUmpireName           = awayUmpireName,

                    TotalYellowCards         = allCards.Count(c => c.CardColour == 0),
                    TotalGreenCards          = allCards.Count(c => c.CardColour == 1),
                    TotalRedCards            = allCards.Count(c => c.CardColour == 2),

                    HomePenaltyCorners       = homePenaltyCorners,
                    AwayPenaltyCorners       = awayPenaltyCorners,

                    HomePenalties            = homePenalties,
                    AwayPenalties            = awayPenalties
                });
            }

            // The list is swapped in only after every row is built, so an exception partway
            // through leaves the previous list in place.
            _allFixtures = items;
            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            // Errors surface through StatusMessage, which turns HasStatusMessage true; nothing is
            // rethrown to the caller.
            StatusMessage = $"Error loading fixtures: {ex.Message}";
            Console.WriteLine($"[TechTableAdminFixtureViewModel] {ex.Message}");
        }
        finally
        {
            IsBusy       = false;
            IsRefreshing = false;
        }
    }

    // ── Apply Filter and Sort ─────────────────────────────────────────────

    partial void OnSearchTextChanged(string value) => ApplyFilterAndSort();

    /// <summary>
    /// Each toolkit-generated change hook re-runs the whole filter from _allFixtures.
    /// </summary>
    partial void OnSelectedSortIndexChanged(int value) => ApplyFilterAndSort();

    partial void OnSelectedStatusFilterIndexChanged(int value) => ApplyFilterAndSort();

    /// <summary>
    /// Applies the date window, then the text search, then the status filter, then the sort, and
    /// finally renumbers. Status index 0 and any sort index outside 0 to 3 leave the rows as they
    /// are, which is the newest-first load order. The query is deferred and runs once, when the new
    /// collection enumerates it.
    /// </summary>
    private void ApplyFilterAndSort()
    {
        // Comparing .Date values makes both bounds inclusive: a fixture at 19:00 on the to-date
        // passes, while one at 00:01 the following day does not.
        var filtered = _allFixtures
            .Where(f => f.FixtureDateTime.Date >= FilterFromDate.Date &&
                        f.FixtureDateTime.Date <= FilterToDate.Date);

        // Search filter
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // The search is a case-insensitive substring match across the two league names, the
            // two affiliate names and the resolved LeagueName. A blank or whitespace-only search
            // applies no text filter.
            var searchLower = SearchText.ToLower();
            filtered = filtered.Where(f =>
                f.HomeLeagueName.ToLower().Contains(searchLower) ||
                f.AwayLeagueName.ToLower().Contains(searchLower) ||
                f.HomeAffiliateName.ToLower().Contains(searchLower) ||
                f.AwayAffiliateName.ToLower().Contains(searchLower) ||
                f.LeagueName.ToLower().Contains(searchLower)
            );
        }

        // Status filter
        filtered = SelectedStatusFilterIndex switch
        {
            1 => filtered.Where(f => f.IsPending),
            2 => filtered.Where(f => f.IsInProgress),
            3 => filtered.Where(f => f.IsSignedOff),
            4 => filtered.Where(f => f.IsForfeit),
            _ => filtered
        };

        // Sort
        filtered = SelectedSortIndex switch
        {
            0 => filtered.OrderBy(f => f.FixtureDateTime),
            1 => filtered.OrderByDescending(f => f.FixtureDateTime),
            2 => filtered.OrderBy(f => f.HomeLeagueName),
            3 => filtered.OrderByDescending(f => f.HomeLeagueName),
            _ => filtered
        };

        // Renumber
        int i = 0;
        // Index is rewritten in final sorted order as the collection fills. For example, three
        // rows that survive the filters get Index 0, 1 and 2, whatever their load indexes were.
        FilteredFixtures = new ObservableCollection<AdminFixtureItem>(
            filtered.Select(f => { f.Index = i++; return f; }));
    }

    /// <summary>
    /// Gathers in one call what a create-fixture form needs: leagues ordered by description,
    /// affiliate leagues ordered by name, the season id, active venues ordered by name, and
    /// id-to-name maps for leagues and affiliates.
    /// </summary>
    public async Task<(IReadOnlyList<SqliteLeague> Leagues, IReadOnlyList<SqliteAffiliateLeague> AffiliateLeagues, int CalendarSeasonId, IReadOnlyList<SqliteFederationVenue> Venues, IReadOnlyDictionary<int, string> LeagueNames, IReadOnlyDictionary<int, string> AffiliateNames)> GetCreateFixtureDataAsync()
    {
        var leaguesRaw = await _leagueService.GetSqliteLeaguesFromSqliteAsync();
        var leagues = leaguesRaw.OrderBy(l => l.LeagueDescription).ToList();
        var affiliateLeaguesRaw = await _affiliateLeagueService.GetAllSqliteAffiliateLeaguesAsync();
        var affiliateLeagues = affiliateLeaguesRaw.OrderBy(al => al.AffiliateLeagueName).ToList();
        var affiliateNamesRaw = await _affiliateService.GetSqliteAssociationFederationAffiliatesAsync();
        // Keyed by AssociationFederationAffiliateId, with null names replaced by empty strings.
        var affiliateNames = affiliateNamesRaw.ToDictionary(a => a.AssociationFederationAffiliateId, a => a.Name ?? string.Empty);
        // Uses the same first-name-per-id grouping as LoadFixturesAsync; because leagues are
        // already sorted, a duplicated id keeps the name that comes first by description.
        var leagueNames = leagues.GroupBy(l => l.LeagueId).ToDictionary(g => g.Key, g => g.First().LeagueName ?? string.Empty);

        var venuesRaw = await _venueService.GetSqliteFederationVenuesAsync();
        // Inactive venues are excluded from the returned list.
        var venues = venuesRaw.Where(v => v.IsActive).OrderBy(v => v.FederationVenueName).ToList();

        var calendarSeason = await _calendarSeasonService.GetCurrentOrLatestCalendarSeasonFromSqliteAsync();
        // Returns a season id of 0 when no season exists at all; callers receive that value
        // unchanged.
        return (leagues, affiliateLeagues, calendarSeason?.CalendarSeasonId ?? 0, venues, leagueNames, affiliateNames);
    }

    [RelayCommand]
    private async Task SelectFixtureAsync(AdminFixtureItem fixture)
    {
        if (fixture is null) return;
        // Navigates relative to the current Shell location and passes the fixture id as a query
        // parameter; a null row does nothing.
        await Shell.Current.GoToAsync($"techtablefixturedetail?fixtureId={fixture.FederationFixtureId}");
    }

    [RelayCommand]
    private async Task SelectScorecardAsync(AdminFixtureItem fixture)
    {
        if (fixture is null) return;
        // Same pattern as SelectFixtureAsync, for the scorecard route.
        await Shell.Current.GoToAsync($"techtablefixturescorecard?fixtureId={fixture.FederationFixtureId}");
    }

    // ── Officials Sheet Data Methods ──────────────────────────────────────

    /// <summary>
    /// Get all current season members from the database.
    /// </summary>
    public async Task<IReadOnlyList<SqliteAllCurrentSeasonMember>> GetAllMembersAsync()
    {
        // Falls back to the latest season as LoadFixturesAsync does; season 0 only when there is
        // no season at all.
        var currentSeason = await _calendarSeasonService.GetCurrentOrLatestCalendarSeasonFromSqliteAsync();
        int calendarSeasonId = currentSeason?.CalendarSeasonId ?? 0;

        // Officials are read for the resolved season, while members come from the
        // all-current-season source, which takes no season argument.
        var officials = await _federationOfficialService.GetSqliteFederationOfficialsBySeasonAsync(calendarSeasonId);
        var allCurrentSeasonMembersRaw = await _allCurrentSeasonMemberService.GetAllMembersAsync();
        var allCurrentSeasonMembers = allCurrentSeasonMembersRaw.ToList();

        // Lookup tables for the fallbacks below. When members share a V1 id or an email, the first
        // one is kept. Emails are upper-cased with the invariant culture, so matching ignores
        // case.
        var byV1Id = allCurrentSeasonMembers
            .Where(m => m.FederationMemberV1Id.HasValue && m.FederationMemberV1Id.Value > 0)
            .GroupBy(m => m.FederationMemberV1Id!.Value)
            .ToDictionary(g => g.Key, g => g.First());

        var byEmail = allCurrentSeasonMembers
            .Where(m => !string.IsNullOrWhiteSpace(m.MemberEmail))
            .GroupBy(m => m.MemberEmail!.ToUpperInvariant())
            .ToDictionary(g => g.Key, g => g.First());

        // Keeps only officials whose IsUmpire is true, so false and null both drop out. Each
        // umpire resolves to a member record in this order: direct MemberId match, a record built
        // from the official's own fields, V1 id, then email. Unmatched officials are removed and
        // the result is sorted by FullName.
        return officials
            .Where(o => o.IsUmpire == true)
            .Select(o =>
            {
                // A positive MemberId always decides the outcome; such an official never reaches
                // the V1 or email match, even when no member has that id.
                if (o.MemberId.HasValue && o.MemberId.Value > 0)
                {
                    var acm = allCurrentSeasonMembers.FirstOrDefault(m => m.MemberId == o.MemberId.Value);
                    if (acm is not null) return acm;
                    // The built record carries only identity and contact fields copied from the
                    // official, so an umpire missing from current season members still appears in
                    // the list.
                    return new SqliteAllCurrentSeasonMember
                    {
                        MemberId        = o.MemberId.Value,
                        MemberFullname  = o.MemberFullname,
                        MemberName      = o.MemberName ?? string.Empty,
                        MemberSurname   = o.MemberSurname ?? string.Empty,
                        MemberEmail     = o.MemberEmail ?? string.Empty,
                        CalendarSeasonId = o.CalendarSeasonId
                    };
                }

                // For example, an official with no MemberId and FederationMemberV1Id 57 returns
                // the member whose FederationMemberV1Id is 57; a V1 id of 0 or less skips this
                // step.
                if (o.FederationMemberV1Id > 0 && byV1Id.TryGetValue(o.FederationMemberV1Id, out var byV1))
                    return byV1;

                if (!string.IsNullOrWhiteSpace(o.MemberEmail) &&
                    byEmail.TryGetValue(o.MemberEmail.ToUpperInvariant(), out var byEmailMatch))
                    return byEmailMatch;

                // Null marks an unmatched official for the Where below, and the null-forgiving
                // operator on the result relies on that filter.
                return null;
            })
            .Where(m => m is not null)
            .OrderBy(m => m!.FullName)
            .ToList()!;
    }

    /// <summary>
    /// Save official selections for a fixture to database and optionally to server.
    /// </summary>
    public async Task SaveOfficialsAsync(AdminFixtureItem item, int? umpire1Id, int? umpire2Id)
    {
        try
        {
            var currentSeason = await _calendarSeasonService.GetCurrentOrLatestCalendarSeasonFromSqliteAsync();
            // The fixture is looked up only within the season the list uses, falling back to the
            // latest season as LoadFixturesAsync does. An item from another season, or from
            // season 0, is not found, and the method returns without saving or alerting.
            var allFixtures   = await _sqliteFederationFixtureService.GetFederationFixturesByCalendarSeasonAsync(currentSeason?.CalendarSeasonId ?? 0);
            var fixture = allFixtures.FirstOrDefault(f => f.FederationFixtureId == item.FederationFixtureId);
            if (fixture is null) return;

            var allMembersRaw = await _allCurrentSeasonMemberService.GetAllMembersAsync();
            var allMembers = allMembersRaw.ToDictionary(m => m.MemberId);
            // Names come from current season members; an id not found there saves an empty name
            // instead of keeping the previous one.
            var homeUmpireName = umpire1Id.HasValue && allMembers.TryGetValue(umpire1Id.Value, out var h) ? h.FullName : string.Empty;
            var awayUmpireName = umpire2Id.HasValue && allMembers.TryGetValue(umpire2Id.Value, out var a) ? a.FullName : string.Empty;

            // Ids of 0 or less clear the assignment, as null does, because the positive-value
            // pattern fails for both. Both id fields are written so LoadFixturesAsync reads the
            // same value whichever field it uses.
            fixture.HomeUmpireAssociationMemberId = umpire1Id is > 0 ? umpire1Id : null;
            fixture.AwayUmpireAssociationMemberId = umpire2Id is > 0 ? umpire2Id : null;
            fixture.HomeUmpireMemberid             = umpire1Id is > 0 ? umpire1Id : null;
            fixture.AwayUmpireMemberid             = umpire2Id is > 0 ? umpire2Id : null;
            fixture.HomeUmpireFullname             = homeUmpireName;
            fixture.AwayUmpireFullname             = awayUmpireName;
            // SyncRequired and the unsynced entity update entry mark this change for a later sync
            // pass if the immediate sync below is skipped or fails.
            fixture.SyncRequired                   = true;

            await _sqliteFederationFixtureService.UpdateAsync(fixture);

            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated            = "SqliteFederationFixture",
                EntityUpdateDateTime     = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });

            // Patches the on-screen row in place, which avoids a full reload that would repeat
            // every fixture's event queries.
            item.HomeUmpireMemberId = umpire1Id is > 0 ? umpire1Id : null;
            item.AwayUmpireMemberId = umpire2Id is > 0 ? umpire2Id : null;
            item.HomeUmpireName     = homeUmpireName;
            item.AwayUmpireName     = awayUmpireName;

            ForceRefreshFixtureRow(item);

            // The confirmation appears as soon as the fixture is stored locally, before role
            // updates and server sync run, so a later server failure is never shown to the user.
            await _alertService.ShowAsync("Saved", "Officials saved locally.", "OK");

            // Umpire roles are stored locally whatever the connectivity; only the server pushes
            // below need internet access.
            await SaveUmpireRolesLocallyAsync(umpire1Id, umpire2Id);

            // ── Cloud sync ────────────────────────────────────────────────
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                bool success = false;
                // Fixture sync exceptions are caught here so they never reach the outer catch,
                // which would rethrow after the local save had already succeeded.
                try
                {
                    success = await _dataSyncUpService.SyncUpFederationFixturesAsync(new List<SqliteFederationFixture> { fixture });
                }
                catch (Exception syncEx)
                {
                    Console.WriteLine($"[TechTableAdminFixtureViewModel.SaveOfficialsAsync] Sync exception: {syncEx.GetType().Name} - {syncEx.Message}");
                }

                // A false result is only logged, and the SyncRequired flag set earlier stays on
                // the stored fixture.
                if (!success)
                    Console.WriteLine($"[TechTableAdminFixtureViewModel.SaveOfficialsAsync] Remote upsert failed for fixture {fixture.FederationFixtureId}. Saved locally; will retry on next sync.");

                // Role sync runs even when the fixture sync failed, and each role is attempted
                // separately.
                await TrySyncUmpireRolesToServerAsync(umpire1Id, umpire2Id);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[TechTableAdminFixtureViewModel.SaveOfficialsAsync] {ex.Message}");
            // Any other failure, including in the local update or the alert, is logged and
            // rethrown, so the caller must handle it.
            throw;
        }
    }

    private async Task SaveUmpireRolesAsync(int? umpire1Id, int? umpire2Id)
    {
        var idsToProcess      = new[] { umpire1Id, umpire2Id }.Where(id => id.HasValue).Select(id => id!.Value).Distinct();
        var allMembersRaw     = await _allCurrentSeasonMemberService.GetAllMembersAsync();
        var allCurrentSeasonMembers = allMembersRaw.ToDictionary(m => m.MemberId);

        foreach (var memberId in idsToProcess)
        {
            if (!allCurrentSeasonMembers.TryGetValue(memberId, out var members)) continue;

            const string umpireRoleId = "637B527B-2E04-4798-8D48-7D78F38138A5";

            var role = new SqliteMemberRole
            {
                MemberId      = members.MemberId,
                RoleId        = umpireRoleId,
                RoleName      = "Umpire",
                MemberCode    = members.MemberCode ?? string.Empty,
                MemberName    = members.MemberName ?? string.Empty,
                MemberSurname = members.MemberSurname ?? string.Empty,
                MemberEmail   = members.MemberEmail ?? string.Empty
            };

            await _sqliteMemberRoleService.UpsertMemberRoleAsync(role);

            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated        = "SqliteMemberRole",
                EntityUpdateDateTime = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = null
            });

            try
            {
                await _sqlServerMemberRoleService.UpsertMemberRoleAsync(role);
                Console.WriteLine($"[SaveUmpireRolesAsync] Umpire role upserted remotely for MemberId={memberId}.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[SaveUmpireRolesAsync] Remote upsert failed for MemberId={memberId}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Upserts one local umpire role for each distinct assigned member and logs an entity update
    /// with a null sync flag per role; ids with no current season member get no role.
    /// </summary>
    private async Task SaveUmpireRolesLocallyAsync(int? umpire1Id, int? umpire2Id)
    {
        var roles = await BuildAssignedUmpireRolesAsync(umpire1Id, umpire2Id);
        foreach (var role in roles)
        {
            await _sqliteMemberRoleService.UpsertMemberRoleAsync(role);

            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated            = "SqliteMemberRole",
                EntityUpdateDateTime     = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = null
            });
        }
    }

    /// <summary>
    /// Checks connectivity itself and returns at once when offline, then rebuilds the same role
    /// list as the local step.
    /// </summary>
    private async Task TrySyncUmpireRolesToServerAsync(int? umpire1Id, int? umpire2Id)
    {
        if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            return;

        var roles = await BuildAssignedUmpireRolesAsync(umpire1Id, umpire2Id);
        foreach (var role in roles)
        {
            // Each upsert has its own try, so one member's failure does not stop the rest;
            // failures are only logged.
            try
            {
                await _sqlServerMemberRoleService.UpsertMemberRoleAsync(role);
                Console.WriteLine($"[TrySyncUmpireRolesToServerAsync] Umpire role upserted remotely for MemberId={role.MemberId}.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[TrySyncUmpireRolesToServerAsync] Remote upsert failed for MemberId={role.MemberId}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Turns the two chosen umpire ids into umpire role records. For example, (12, 12) gives one
    /// role for member 12 if that member exists, while (null, 0) gives an empty list without
    /// fetching members.
    /// </summary>
    private async Task<List<SqliteMemberRole>> BuildAssignedUmpireRolesAsync(int? umpire1Id, int? umpire2Id)
    {
        var idsToProcess = new[] { umpire1Id, umpire2Id }
            .Where(id => id.HasValue && id.Value > 0)
            .Select(id => id!.Value)
            .Distinct()
            .ToList();

        // The early return skips the member query when neither id is positive.
        if (idsToProcess.Count == 0)
            return new List<SqliteMemberRole>();

        var allMembersRaw = await _allCurrentSeasonMemberService.GetAllMembersAsync();
        var allCurrentSeasonMembers = allMembersRaw.ToDictionary(m => m.MemberId);
        var roles = new List<SqliteMemberRole>();

        foreach (var memberId in idsToProcess)
        {
            // Ids with no current season member are skipped without notice, so fewer roles than
            // ids can come back.
            if (!allCurrentSeasonMembers.TryGetValue(memberId, out var members))
                continue;

            // Every role built here shares this fixed role id and the role name below.
            const string umpireRoleId = "637B527B-2E04-4798-8D48-7D78F38138A5";

            roles.Add(new SqliteMemberRole
            {
                MemberId = members.MemberId,
                RoleId = umpireRoleId,
                RoleName = "Umpire",
                MemberCode = members.MemberCode ?? string.Empty,
                MemberName = members.MemberName ?? string.Empty,
                MemberSurname = members.MemberSurname ?? string.Empty,
                MemberEmail = members.MemberEmail ?? string.Empty
            });
        }

        return roles;
    }

    /// <summary>
    /// Insert a new fixture locally and optionally sync to server.
    /// </summary>
    public async Task InsertFixtureAsync(SqliteFederationFixture fixture)
    {
        try
        {
            // Check for duplicate: same date/time, teams, and league
            var existingFixtures = await _sqliteFederationFixtureService.GetFederationFixturesByCalendarSeasonAsync(fixture.CalendarSeasonId);
            // A duplicate needs an exact DateTime match plus the same home and away affiliate
            // league ids and the same league id within the fixture's season. A fixture one minute
            // later, or one with home and away swapped, does not count as a duplicate.
            var isDuplicate = existingFixtures.Any(f =>
                f.FixtureDateTime == fixture.FixtureDateTime &&
                f.AffiliateLeagueId_Home == fixture.AffiliateLeagueId_Home &&
                f.AffiliateLeagueId_Away == fixture.AffiliateLeagueId_Away &&
                f.FederationFixtureLeagueId == fixture.FederationFixtureLeagueId);

            // On a duplicate, shows an alert and returns without writing anything or reloading.
            if (isDuplicate)
            {
                await _alertService.ShowAsync("Duplicate Fixture",
                    "A fixture with the same date, time, home team, away team, and league already exists.",
                    "OK");
                return;
            }

            // Flagged before insertion so the stored row keeps the flag if the server push below
            // never happens.
            fixture.SyncRequired = true;
            await _sqliteFederationFixtureService.InsertAsync(fixture);

            // The entry is logged as unsynced whatever the outcome of the immediate sync.
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated            = "SqliteFederationFixture",
                EntityUpdateDateTime     = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });

            // Check if online
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            {
                // Offline, the fixture is kept locally with no server attempt, and the list is
                // reloaded so the new row shows.
                await _alertService.ShowAsync("Saved Offline",
                    "Fixture saved locally. It will sync when you are back online.",
                    "OK");
                // The reload still passes through the IsBusy guard, so if a load is already
                // running it returns without doing anything.
                await LoadFixturesCommand.ExecuteAsync(null);
                return;
            }

            // Try server sync
            bool success = await _dataSyncUpService.SyncUpFederationFixturesAsync(new List<SqliteFederationFixture> { fixture });

            // A sync exception, unlike a false result, goes to the catch below, which reports an
            // error even though the local insert has already happened.
            if (success)
            {
                await _alertService.ShowAsync("Success",
                    "Fixture saved and synced to server successfully.",
                    "OK");
            }
            else
            {
                await _alertService.ShowAsync("Sync Failed",
                    "Fixture saved locally but could not be synced. It will retry later.",
                    "OK");
            }

            // Reloads in both online outcomes so the new fixture appears in the list.
            await LoadFixturesCommand.ExecuteAsync(null);
        }
        catch (Exception ex)
        {
            // Errors are reported through StatusMessage and an alert and are not rethrown.
            StatusMessage = $"Error saving fixture: {ex.Message}";
            Console.WriteLine($"[TechTableAdminFixtureViewModel.InsertFixtureAsync] {ex}");
            await _alertService.ShowAsync("Error",
                $"Could not save fixture: {ex.Message}",
                "OK");
        }
    }

    /// <summary>
    /// Removing the row and reinserting it at the same position raises collection change
    /// notifications, so a bound list redraws it with the patched umpire fields. A row not in the
    /// current filtered view is left alone.
    /// </summary>
    private void ForceRefreshFixtureRow(AdminFixtureItem item)
    {
        int index = FilteredFixtures.IndexOf(item);
        if (index < 0) return;
        FilteredFixtures.RemoveAt(index);
        FilteredFixtures.Insert(index, item);
    }
}
