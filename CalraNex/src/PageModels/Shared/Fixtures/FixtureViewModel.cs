/*
 * Backs a fixture list page that reads fixtures, events and members from the local SQLite
 * services, lets the user filter, search and sort them, and edits or creates fixtures that are
 * later pushed to the server. LoadFixturesAsync builds one AdminFixtureItem per fixture of the
 * current or latest calendar season into _allFixtures. ApplyFilterAndSort derives FilteredFixtures
 * from that list and runs again whenever the date range, search text or sort index changes.
 * SaveOfficialsAsync and InsertFixtureAsync write to SQLite first, set SyncRequired, add an entity
 * update row, and then try an immediate sync when the device has internet.
 */
using System.Collections.ObjectModel;
using CalraNex.ViewModels.TechTableAdmin;
using WelvaDor.Data.Constants;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;
using CalraNex.ViewModels.AffiliateAdmin;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.PageModels.Shared.Fixtures;

public partial class FixtureViewModel : ObservableObject
{
    private readonly ISqliteCurrentSeasonMemberService _currentSeasonMemberService;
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
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
    private readonly ISqliteFixtureMemberService _fixtureMemberService;
    private readonly MapperService _mapperService;
    private readonly IAlertService _alertService;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isRefreshing;

    /// <summary>
    /// Setting either bound re-runs ApplyFilterAndSort on the in-memory list without reloading from
    /// the database. SetProperty's result is ignored, so the list is rebuilt even when the value is
    /// unchanged.
    /// </summary>
    public DateTime FilterFromDate
    {
        get => _filterFromDate;
        set
        {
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

    /// <summary>
    /// When true, LoadFixturesAsync limits the list to fixtures where the logged-in member is an
    /// umpire, whatever the stored roles say. It is only read at load time, so changing it needs a
    /// reload to take effect.
    /// </summary>
    public bool ForceAssignedUmpireFilter { get; set; } = false;

    /// <summary>
    /// Holds every loaded fixture with no filtering applied. This field is initialised before the
    /// constructor body runs, so the filter calls made by the constructor's date assignments work
    /// on an empty list.
    /// </summary>
    private List<AdminFixtureItem> _allFixtures = [];

    private DateTime _filterFromDate;
    private DateTime _filterToDate;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private int _selectedSortIndex = 1; // 0=Date (Oldest), 1=Date (Newest), 2=League (A-Z), 3=League (Z-A)

    [ObservableProperty]
    private ObservableCollection<AdminFixtureItem> _filteredFixtures = [];

    /// <summary>
    /// Lets the view show the status area only when StatusMessage holds more than whitespace.
    /// NotifyPropertyChangedFor on _statusMessage raises the change for this property.
    /// </summary>
    public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

    public FixtureViewModel(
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
        ISqliteCurrentSeasonMemberService currentSeasonMemberService,
        IDataSyncUpService dataSyncUpService,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        ISqliteFixtureMemberService fixtureMemberService,
        MapperService mapperService,
        IAlertService alertService)
    {
        _sqliteFederationFixtureService = sqliteFederationFixtureService;
        _sqlServerFederationFixtureService = sqlServerFederationFixtureService;
        _calendarSeasonService = calendarSeasonService;
        _leagueService = leagueService;
        _affiliateLeagueService = affiliateLeagueService;
        _affiliateService = affiliateService;
        _venueService = venueService;
        _goalEventService = goalEventService;
        _cardEventService = cardEventService;
        _penaltyCornerEventService = penaltyCornerEventService;
        _penaltyEventService = penaltyEventService;
        _allCurrentSeasonMemberService = allCurrentSeasonMemberService;
        _currentSeasonMemberService = currentSeasonMemberService;
        _dataSyncUpService = dataSyncUpService;
        _sqliteEntityUpdateService = sqliteEntityUpdateService;
        _fixtureMemberService = fixtureMemberService;
        _mapperService = mapperService;
        _alertService = alertService;

        // These assignments go through the property setters, so they also run ApplyFilterAndSort.
        // The default window is 30 days on each side of today, so 61 calendar days counting today.
        FilterFromDate = DateTime.Today.AddDays(-30);
        FilterToDate = DateTime.Today.AddDays(30);
    }

    [RelayCommand]
    public async Task LoadFixturesAsync()
    {
        // A second call made while a load is still running returns at once and does nothing.
        // Because of this guard, LoadFixturesCommand runs from the insert path are skipped if a
        // load is already in progress.
        if (IsBusy) return;

        try
        {
            IsBusy = true;
            StatusMessage = string.Empty;

            var calendarSeason = await _calendarSeasonService.GetCurrentOrLatestCalendarSeasonFromSqliteAsync();

            // With no season, the message is shown and _allFixtures keeps whatever an earlier load
            // put there.
            if (calendarSeason == null)
            {
                StatusMessage = "No active calendar season found.";
                return;
            }

            var fixtures = (await _sqliteFederationFixtureService.GetFederationFixturesByCalendarSeasonAsync(calendarSeason.CalendarSeasonId)).ToList();

            // The umpire restriction is applied before any per-fixture queries, so fixtures that
            // are filtered out cost no further lookups.
            if (await ShouldFilterToAssignedUmpireAsync())
                fixtures = await FilterFixturesForLoggedInUmpireAsync(fixtures);

            // Grouping by LeagueId keeps the first name when ids repeat, so duplicates cannot make
            // ToDictionary throw. The member dictionary, by contrast, throws on a repeated
            // MemberId, and the catch block reports that as a load error.
            var leagues = (await _leagueService.GetSqliteLeaguesFromSqliteAsync()).GroupBy(l => l.LeagueId).ToDictionary(g => g.Key, g => g.First().LeagueName ?? string.Empty);
            var allMembers = (await _allCurrentSeasonMemberService.GetAllMembersAsync()).ToDictionary(m => m.MemberId);

            var items = new List<AdminFixtureItem>();
            int index = 0;

            // Items are built newest first. Each fixture needs ten awaited service calls (goals,
            // cards, penalty corners, penalties and players, each for home and away), so load time
            // grows with the number of fixtures.
            foreach (var f in fixtures.OrderByDescending(f => f.FixtureDateTime))
            {
                // Goals
                var homeGoals = (await _goalEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).Count();
                var awayGoals = (await _goalEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).Count();

                // Cards
                var homeCards = (await _cardEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).ToList();
                var awayCards = (await _cardEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).ToList();
                // Home and away cards are kept separately for the per-side counts. The combined
                // list feeds the totals.
                var allCards = homeCards.Concat(awayCards).ToList();

                // Penalty Corners
                var homePenaltyCorners = (await _penaltyCornerEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).Count();
                var awayPenaltyCorners = (await _penaltyCornerEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).Count();

                // Penalties
                var homePenalties = (await _penaltyEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).Count();
                var awayPenalties = (await _penaltyEventService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).Count();

                // Member names
                var techTableName = f.TechTableAssociationMemberId.HasValue && allMembers.TryGetValue(f.TechTableAssociationMemberId.Value, out var tt) ? tt.FullName : null;
                var homeManagerName = f.HomeTeamManagerMemberId.HasValue && allMembers.TryGetValue(f.HomeTeamManagerMemberId.Value, out var hm) ? hm.FullName : null;
                var homeCoachName = f.HomeTeamCoachMemberId.HasValue && allMembers.TryGetValue(f.HomeTeamCoachMemberId.Value, out var hc) ? hc.FullName : null;
                var awayManagerName = f.AwayTeamManagerMemberId.HasValue && allMembers.TryGetValue(f.AwayTeamManagerMemberId.Value, out var am) ? am.FullName : null;
                var awayCoachName = f.AwayTeamCoachMemberId.HasValue && allMembers.TryGetValue(f.AwayTeamCoachMemberId.Value, out var ac) ? ac.FullName : null;

                // Players
                var homeNoPlayers = (await _fixtureMemberService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: true)).Count();
                var awayNoPlayers = (await _fixtureMemberService.GetByFixtureAsync(f.FederationFixtureId, isHomeTeam: false)).Count();

                // Umpire names
                var homeUmpireId = f.HomeUmpireAssociationMemberId ?? f.HomeUmpireMemberid;
                var awayUmpireId = f.AwayUmpireAssociationMemberId ?? f.AwayUmpireMemberid;
                // When no member matches the id, the name stored on the fixture is used instead,
                // and an empty string when that is also null.
                var homeUmpireName = homeUmpireId.HasValue && allMembers.TryGetValue(homeUmpireId.Value, out var hu) ? hu.FullName : f.HomeUmpireFullname ?? string.Empty;
                var awayUmpireName = awayUmpireId.HasValue && allMembers.TryGetValue(awayUmpireId.Value, out var au) ? au.FullName : f.AwayUmpireFullname ?? string.Empty;

                items.Add(new AdminFixtureItem
                {
                    Index = index++,
                    FederationFixtureId = f.FederationFixtureId,
                    FixtureDateTime = f.FixtureDateTime,
                    HomeLeagueName = f.HomeLeagueName ?? string.Empty,
                    AwayLeagueName = f.AwayLeagueName ?? string.Empty,
                    HomeAffiliateName = f.HomeAffiliateName ?? string.Empty,
                    AwayAffiliateName = f.AwayAffiliateName ?? string.Empty,
                    HomeTeamDisplay = $"{ViewModels.AffiliateAdmin.FixtureItem.Truncate(f.HomeAffiliateName ?? string.Empty, 8)} {ViewModels.AffiliateAdmin.FixtureItem.Truncate(f.HomeLeagueName ?? string.Empty, 10)}".Trim(),
                    AwayTeamDisplay = $"{ViewModels.AffiliateAdmin.FixtureItem.Truncate(f.AwayAffiliateName ?? string.Empty, 8)} {ViewModels.AffiliateAdmin.FixtureItem.Truncate(f.AwayLeagueName ?? string.Empty, 10)}".Trim(),
                    LeagueName = f.HomeLeagueId.HasValue ? leagues.GetValueOrDefault(f.HomeLeagueId.Value, string.Empty) : string.Empty,
                    FederationFixtureLeagueName = f.FederationFixtureLeagueName ?? string.Empty,
                    FederationName = f.FederationName ?? string.Empty,
                    Remarks = f.Remarks ?? string.Empty,
                    FixtureStatusId = f.FixtureStatusId,
                    FixtureStatus = f.FixtureStatus ?? string.Empty,
                    HomeScore = homeGoals,
                    AwayScore = awayGoals,
                    TechTablePersonName = techTableName ?? string.Empty,
                    HomeManagerMemberFullname = homeManagerName ?? string.Empty,
                    HomeCoachMemberFullname = homeCoachName ?? string.Empty,
                    AwayManagerMemberFullname = awayManagerName ?? string.Empty,
                    AwayCoachMemberFullname = awayCoachName ?? string.Empty,
                    HomeNoPlayers = homeNoPlayers,
                    AwayNoPlayers = awayNoPlayers,
                    HomeUmpireMemberId = homeUmpireId,
                    AwayUmpireMemberId = awayUmpireId,
                    HomeUmpireName = homeUmpireName ?? string.Empty,
                    AwayUmpireName = awayUmpireName ?? string.Empty,
                    TotalYellowCards = allCards.Count(c => c.CardColour == 0),
                    TotalGreenCards = allCards.Count(c => c.CardColour == 1),
                    TotalRedCards = allCards.Count(c => c.CardColour == 2),
                    HomeGreenCards = homeCards.Count(c => c.CardColour == 1),
                    AwayGreenCards = awayCards.Count(c => c.CardColour == 1),
                    HomeYellowCards = homeCards.Count(c => c.CardColour == 0),
                    AwayYellowCards = awayCards.Count(c => c.CardColour == 0),
                    HomeRedCards = homeCards.Count(c => c.CardColour == 2),
                    AwayRedCards = awayCards.Count(c => c.CardColour == 2),
                    HomePenaltyCorners = homePenaltyCorners,
                    AwayPenaltyCorners = awayPenaltyCorners,
                    HomePenalties = homePenalties,
                    AwayPenalties = awayPenalties
                });
            }

            // The whole list is replaced only after every item has been built, so a failure part
            // way through leaves the earlier list in place.
            _allFixtures = items;
            ApplyFilterAndSort();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error loading fixtures: {ex.Message}";
            // Errors show in the status line and the console instead of an alert. The finally
            // block clears IsRefreshing, so a pull-to-refresh indicator stops even after a failure
            // or the early return for a missing season.
            Console.WriteLine($"[FixtureViewModel] {ex.Message}");
        }
        finally
        {
            IsBusy = false;
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// The toolkit calls this hook after SearchText changes, so filtering reacts to each edit of
    /// the search box.
    /// </summary>
    partial void OnSearchTextChanged(string value) => ApplyFilterAndSort();

    partial void OnSelectedSortIndexChanged(int value) => ApplyFilterAndSort();

    private void ApplyFilterAndSort()
    {
        // Filter by date range
        var filtered = _allFixtures
            .Where(f => f.FixtureDateTime.Date >= FilterFromDate.Date && f.FixtureDateTime.Date <= FilterToDate.Date);

        // Apply search filter if provided
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // Lowercasing both sides makes the match case-insensitive. A fixture matches when any
            // one of the five names contains the text.
            string searchLower = SearchText.ToLower();
            filtered = filtered.Where(f => 
                f.HomeLeagueName.ToLower().Contains(searchLower) ||
                f.AwayLeagueName.ToLower().Contains(searchLower) ||
                f.HomeAffiliateName.ToLower().Contains(searchLower) ||
                f.AwayAffiliateName.ToLower().Contains(searchLower) ||
                f.LeagueName.ToLower().Contains(searchLower)
            );
        }

        // Apply sorting
        filtered = SelectedSortIndex switch
        {
            0 => filtered.OrderBy(f => f.FixtureDateTime),
            1 => filtered.OrderByDescending(f => f.FixtureDateTime),
            2 => filtered.OrderBy(f => f.HomeLeagueName),
            3 => filtered.OrderByDescending(f => f.HomeLeagueName),
            _ => filtered
        };

        // Re-index after filtering and sorting
        int index = 0;
        // The Select runs once, while the ObservableCollection constructor copies the sequence. It
        // overwrites Index on the shared items, so they are numbered 0 to n-1 in display order. A
        // new collection is assigned, not edited in place, so the view gets a single property
        // change.
        FilteredFixtures = new ObservableCollection<AdminFixtureItem>(
            filtered.Select(f => 
            {
                f.Index = index++;
                return f;
            })
        );
    }

    private static bool IsFixtureAssignedToMember(SqliteFederationFixture fixture, int memberId, int? federationMemberV1Id)
    {
        // The member's own id and the optional FederationMemberV1Id are both accepted. All four
        // umpire id fields on the fixture are checked against both ids, so a match in any one of
        // them counts as assigned.
        var memberIds = new HashSet<int> { memberId };
        if (federationMemberV1Id.HasValue)
            memberIds.Add(federationMemberV1Id.Value);

        return (fixture.HomeUmpireAssociationMemberId.HasValue && memberIds.Contains(fixture.HomeUmpireAssociationMemberId.Value))
            || (fixture.AwayUmpireAssociationMemberId.HasValue && memberIds.Contains(fixture.AwayUmpireAssociationMemberId.Value))
            || (fixture.HomeUmpireMemberid.HasValue && memberIds.Contains(fixture.HomeUmpireMemberid.Value))
            || (fixture.AwayUmpireMemberid.HasValue && memberIds.Contains(fixture.AwayUmpireMemberid.Value));
    }

    private async Task<bool> ShouldFilterToAssignedUmpireAsync()
    {
        if (ForceAssignedUmpireFilter)
            return true;

        // Roles are stored as one comma-separated string. A missing or blank value means no
        // filtering.
        var rolesCsv = await SecureStorage.GetAsync("user_roles");
        if (string.IsNullOrWhiteSpace(rolesCsv))
            return false;

        // Entries are trimmed, empty ones are dropped, and the comparison ignores case. For
        // example, " Admin , umpire" gives ["Admin", "umpire"], which matches
        // AuthenticationRole.Umpire.
        return rolesCsv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Any(r => string.Equals(r, AuthenticationRole.Umpire, StringComparison.OrdinalIgnoreCase));
    }

    private async Task<List<SqliteFederationFixture>> FilterFixturesForLoggedInUmpireAsync(List<SqliteFederationFixture> fixtures)
    {
        var email = await SecureStorage.GetAsync("auth_email");
        // A missing email or an unknown member returns an empty list, so an umpire who cannot be
        // identified sees no fixtures instead of all of them.
        if (string.IsNullOrWhiteSpace(email))
            return [];

        var member = await _currentSeasonMemberService.GetByEmailAsync(email);
        if (member == null)
            return [];

        // GroupBy on FederationFixtureId keeps the first fixture for each id, so a fixture that
        // appears more than once in the input is listed only once.
        return fixtures
            .Where(f => IsFixtureAssignedToMember(f, member.MemberId, member.FederationMemberV1Id))
            .GroupBy(f => f.FederationFixtureId)
            .Select(g => g.First())
            .ToList();
    }

    public async Task<(
        IReadOnlyList<SqliteLeague> Leagues,
        IReadOnlyList<SqliteAffiliateLeague> AffiliateLeagues,
        int CurrentSeasonId,
        IReadOnlyList<SqliteFederationVenue> Venues,
        IReadOnlyDictionary<int, string> LeagueNames,
        IReadOnlyDictionary<int, string> AffiliateNames
    )> GetCreateFixtureDataAsync()
    {
        // The leagues are ordered by description before leagueNames is built, so with repeated
        // LeagueIds the name kept is from the first league in that order.
        var leagues = (await _leagueService.GetSqliteLeaguesFromSqliteAsync())
        .OrderBy(l => l.LeagueDescription).ToList();

        var affiliateLeagues = (await _affiliateLeagueService.GetAllSqliteAffiliateLeaguesAsync())
        .OrderBy(al => al.AffiliateLeagueName).ToList();

        var affiliates = await _affiliateService.GetSqliteAssociationFederationAffiliatesAsync();
        // Unlike the league names, this ToDictionary is not grouped, so repeated affiliate ids
        // make it throw. No catch exists in this method, so the exception reaches the caller.
        var affiliateNames = affiliates.ToDictionary(a => a.AssociationFederationAffiliateId, a => a.Name ?? string.Empty);

        var leagueNames = leagues.GroupBy(l => l.LeagueId)
                        .ToDictionary(g => g.Key, g => g.First().LeagueName ?? string.Empty);

        // Only active venues are offered, sorted by name.
        var venues = (await _venueService.GetSqliteFederationVenuesAsync())
            .Where(v => v.IsActive).OrderBy(v => v.FederationVenueName).ToList();

        var calendarSeason = await _calendarSeasonService.GetCurrentOrLatestCalendarSeasonFromSqliteAsync();

        // CurrentSeasonId is 0 when no calendar season exists.
        return (leagues, affiliateLeagues, calendarSeason?.CalendarSeasonId ?? 0, venues, leagueNames, affiliateNames);
    }

    [RelayCommand]
    private async Task SelectFixtureAsync(AdminFixtureItem? fixture)
    {
        // A null parameter from the command is ignored. Otherwise the app navigates to the route
        // with the fixture id as a query parameter.
        if (fixture is null) return;
        await Shell.Current.GoToAsync($"techtablefixturedetail?fixtureId={fixture.FederationFixtureId}");
    }

    [RelayCommand]
    private async Task SelectScorecardAsync(AdminFixtureItem? fixture)
    {
        // Same handling as SelectFixtureAsync, but for the scorecard route.
        if (fixture is null) return;
        await Shell.Current.GoToAsync($"techtablefixturescorecard?fixtureId={fixture.FederationFixtureId}");
    }

    public async Task<IReadOnlyList<SqliteAllCurrentSeasonMember>> GetAllMembersAsync()
    {
        var members = await _allCurrentSeasonMemberService.GetAllMembersAsync();
        // Members are returned as a list sorted by FullName.
        return members.OrderBy(m => m.FullName).ToList();
    }

    /// <summary>
    /// The fixture is looked up in the current season; with no current season, the season with the
    /// highest id is used, and id 0 when there is no season at all.
    /// If the fixture is not found the method returns silently and changes nothing.
    /// </summary>
    public async Task SaveOfficialsAsync(AdminFixtureItem item, int? umpire1Id, int? umpire2Id)
    {
        try
        {
            var calendarSeason = await _calendarSeasonService.GetCurrentOrLatestCalendarSeasonFromSqliteAsync();
            var fixtures = await _sqliteFederationFixtureService.GetFederationFixturesByCalendarSeasonAsync(calendarSeason?.CalendarSeasonId ?? 0);
            var fixture = fixtures.FirstOrDefault(f => f.FederationFixtureId == item.FederationFixtureId);
            if (fixture is null) return;

            var allMembers = await _allCurrentSeasonMemberService.GetAllMembersAsync();
            // ToDictionary throws on a repeated MemberId. The catch below logs that and rethrows
            // it.
            var allMembersDict = allMembers.ToDictionary(m => m.MemberId);

            var homeUmpireName = umpire1Id.HasValue && allMembersDict.TryGetValue(umpire1Id.Value, out var u1)
                ? u1.FullName
                : string.Empty;
            var awayUmpireName = umpire2Id.HasValue && allMembersDict.TryGetValue(umpire2Id.Value, out var u2)
                ? u2.FullName
                : string.Empty;

            // A null or non-positive id clears the field: a lifted comparison such as null > 0 is
            // false. For example, umpire1Id = 0 stores null in both home umpire id fields.
            fixture.HomeUmpireAssociationMemberId = umpire1Id > 0 ? umpire1Id : null;
            fixture.AwayUmpireAssociationMemberId = umpire2Id > 0 ? umpire2Id : null;
            // Both id fields of each side get the same value, so LoadFixturesAsync resolves the
            // same umpire whichever field it reads first.
            fixture.HomeUmpireMemberid = umpire1Id > 0 ? umpire1Id : null;
            fixture.AwayUmpireMemberid = umpire2Id > 0 ? umpire2Id : null;
            fixture.HomeUmpireFullname = homeUmpireName;
            fixture.AwayUmpireFullname = awayUmpireName;
            // SyncRequired, together with the entity update row added after the SQLite update,
            // marks the change for a later upload if the immediate sync below does not run or does
            // not succeed.
            fixture.SyncRequired = true;

            await _sqliteFederationFixtureService.UpdateAsync(fixture);

            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated = nameof(SqliteFederationFixture),
                EntityUpdateDateTime = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });

            // Only the names on the in-memory item are updated. The list is not reloaded here.
            item.HomeUmpireName = homeUmpireName;
            item.AwayUmpireName = awayUmpireName;

            // Offline, the user is told the change was kept locally, and no sync is attempted.
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            {
                await _alertService.ShowAsync("Saved Offline", "Officials saved locally. They will sync when you are back online.", "OK");
                return;
            }

            var updated = await _dataSyncUpService.SyncUpFederationFixturesAsync(new List<SqliteFederationFixture> { fixture });
            // A failed remote upsert is only written to the console. No alert is shown, and the
            // local row keeps SyncRequired set.
            if (!updated)
                Console.WriteLine($"[FixtureViewModel.SaveOfficialsAsync] Remote upsert failed for fixture {fixture.FederationFixtureId}.");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FixtureViewModel.SaveOfficialsAsync] {ex.Message}");
            // Unlike InsertFixtureAsync, errors here are logged and rethrown, so the caller has to
            // handle them.
            throw;
        }
    }

    public async Task InsertFixtureAsync(SqliteFederationFixture fixture)
    {
        try
        {
            // Duplicate check: same datetime, same home and away teams, same league
            var allFixtures = await _sqliteFederationFixtureService.GetFederationFixturesByCalendarSeasonAsync(fixture.CalendarSeasonId);
            // The check covers fixtures of the new fixture's own calendar season only, and
            // DateTime equality is exact, so the same teams 1 minute apart do not count as a
            // duplicate.
            bool isDuplicate = allFixtures.Any(f =>
                f.FixtureDateTime == fixture.FixtureDateTime &&
                f.AffiliateLeagueId_Home == fixture.AffiliateLeagueId_Home &&
                f.AffiliateLeagueId_Away == fixture.AffiliateLeagueId_Away &&
                f.FederationFixtureLeagueId == fixture.FederationFixtureLeagueId
            );

            if (isDuplicate)
            {
                await _alertService.ShowAsync("Duplicate Fixture", "A fixture with the same date, time, home team, away team, and league already exists.", "OK");
                return;
            }

            // Set SyncRequired flag to true so it gets synced to SQL Server
            fixture.SyncRequired = true;
            
            // Set CreatedByMemberId from current logged in user
            var memberIdStr = await SecureStorage.GetAsync("auth_member_id");
            // A missing or non-numeric stored member id leaves CreatedByMemberId null, and the
            // insert still goes ahead.
            fixture.CreatedByMemberId = int.TryParse(memberIdStr, out var memberId) ? memberId : null;
            
            await _sqliteFederationFixtureService.InsertAsync(fixture);
            
            // Add to entity update queue for background sync
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated = nameof(SqliteFederationFixture),
                EntityUpdateDateTime = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = false
            });
            
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            {
                await _alertService.ShowAsync("Saved Offline", "Fixture saved locally. It will sync when you are back online.", "OK");
                // The list is reloaded on every path that saved the fixture, so the new fixture
                // appears even when it is offline or failed to sync.
                await LoadFixturesCommand.ExecuteAsync(null);
                return;
            }

            // Only the new fixture is sent. The alert tells the user whether it reached the server
            // or will be retried later.
            var synced = await _dataSyncUpService.SyncUpFederationFixturesAsync(new List<SqliteFederationFixture> { fixture });
            if (synced)
            {
                await _alertService.ShowAsync("Success", "Fixture saved and synced to server successfully.", "OK");
            }
            else
            {
                await _alertService.ShowAsync("Sync Failed", "Fixture saved locally but could not be synced. It will retry later.", "OK");
            }
            await LoadFixturesCommand.ExecuteAsync(null);
        }
        catch (Exception ex)
        {
            // Errors are not rethrown. The user sees them in the status line and in an alert, and
            // the list is not reloaded.
            StatusMessage = $"Error saving fixture: {ex.Message}";
            Console.WriteLine($"[FixtureViewModel.InsertFixtureAsync] {ex}");
            await _alertService.ShowAsync("Error", $"Could not save fixture: {ex.Message}", "OK");
        }
    }
}
