/*
 * Drives a fixture detail screen that shows the home and away squads of one federation fixture. It
 * lets an affiliate admin or a tech table operator change those squads and pick a manager or
 * coach, writing each change to the local SQLite store before any push to the server. When Shell
 * navigation sets FixtureId, LoadAsync runs and fills the fixture, the per-side edit rights, the
 * affiliate and gender ids and both member collections; the commands then read that shared state
 * and use the selected tab to decide which side they act on. A member edit goes from each wrapped
 * row's RequestSave callback through a 400 ms per-member debounce into SaveMemberAsync, which
 * marks the row dirty, adds a change record and schedules a 600 ms debounced background push
 * guarded by a one-slot semaphore. IsBusy guards loading and the roster commands against running
 * again while already running.
 */
using CalraNex.Models;
using CalraNex.Pages.TechTable;
using CalraNex.Services;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace CalraNex.ViewModels.AffiliateAdmin;

[QueryProperty(nameof(FixtureId), "fixtureId")]
public partial class AffiliateAdminFixtureDetailViewModel
    : ObservableObject
{
    /// <summary>
    /// Services are injected once and kept for the view model's lifetime; the SQLite services hold
    /// the local copy that edits write first, and the sync and connectivity services decide when
    /// that copy is pushed.
    /// </summary>
    private readonly ISqliteFederationFixtureService _fixtureService;
    private readonly ISqliteAffiliateLeagueMemberService _memberService;
    private readonly ISqliteFixtureMemberService _fixtureMemberService;
    private readonly ISqliteAffiliateAdminService _affiliateAdminService;
    private readonly ISqliteCalendarSeasonService _calendarSeasonService;
    private readonly ISqliteCurrentSeasonMemberService _currentSeasonMemberService;
    private readonly ISqliteAllCurrentSeasonMemberService _allCurrentSeasonMemberService;
    private readonly ISqliteAffiliateLeagueService _affiliateLeagueService;
    private readonly ISyncSqliteToSql_AffiliateLeagueMemberService _syncLeagueMemberService;
    private readonly ISuggestFixtureMembersService _suggestService;
    private readonly ISqliteEntityUpdateService _entityUpdateService;
    private readonly IConnectivityService _connectivityService;
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly IAlertService _alertService;
    /// <summary>
    /// Affiliate and gender ids are set by LoadAsync on the main thread and later read by
    /// ChooseMemberAsync and ProvisionPlayerAsync. They stay 0 until a load completes. Outside tech
    /// table mode the away affiliate id also stays 0 unless the user administers the away
    /// affiliate.
    /// </summary>
    private int _awayAffiliateId;
    private int _homeAffiliateId;
    private int _homeGenderId;
    private int _awayGenderId;
    /// <summary>
    /// Holds the token of the one pending background sync. Each TrySyncFixtureMembersAsync call
    /// cancels and replaces it, whichever side it is for, so only the last request made within 600
    /// ms goes on to push.
    /// </summary>
    private CancellationTokenSource? _syncDebounceCts;

    /// <summary>
    /// Chooses between tech table rules (edit rights from sign-off alone, names looked up among all
    /// current-season members, empty squads seeded from the league) and affiliate admin rules. It
    /// raises no change notification, and LoadAsync reads it after several awaits, so it should be
    /// set before FixtureId starts the load.
    /// </summary>
    public bool IsTechTableMode { get; set; }

    /// <summary>Convenience property: true when StatusMessage is non-empty.</summary>
    public bool HasStatusMessage => !string.IsNullOrEmpty(StatusMessage);

    /// <summary>Inverse of IsBusy for command CanExecute bindings.</summary>
    public bool IsNotBusy => !IsBusy;

    /// <summary>True when the Home tab content is shown.</summary>
    public bool IsHomeTabVisible => SelectedTabIndex == 0;

    /// <summary>True when the Away tab content is shown.</summary>
    public bool IsAwayTabVisible => SelectedTabIndex == 1;

    /// <summary>Header-row label for the Home tab (count baked in).</summary>
    public string HomeMemberCount => $"Home ({HomeMembers.Count})";

    /// <summary>Header-row label for the Away tab (count baked in).</summary>
    public string AwayMemberCount => $"Away ({AwayMembers.Count})";

    /// <summary>True when the affiliate can add a member on the currently shown tab.</summary>
    public bool CanAddMember =>
        (IsEditable && IsHomeTabVisible) || (IsAwayEditable && IsAwayTabVisible);

    /// <summary>Text colour for the Home tab — purple when active, grey when inactive.</summary>
    public string HomeTabTextColor => SelectedTabIndex == 0 ? "#512BD4" : "#6B7280";

    /// <summary>Text colour for the Away tab — purple when active, grey when inactive.</summary>
    public string AwayTabTextColor => SelectedTabIndex == 1 ? "#512BD4" : "#6B7280";

    /// <summary>Formatted fixture date — avoids XAML stringFormat issues.</summary>
    public string FixtureDateText => Fixture?.FixtureDateTime.ToString("dd MMM yyyy  HH:mm") ?? string.Empty;

    /// <summary>
    /// Tab label for the Home tab: "AffiliateName – LeagueName"
    /// e.g. "Team A – League B"
    /// </summary>
    public string HomeTabLabel
    {
        // Null or blank parts are dropped before joining. For example, affiliate "Team A" with a
        // blank league name gives just "Team A", and two blank parts give the fallback "Home".
        get
        {
            var parts = new[]
            {
                Fixture?.HomeAffiliateName,
                HomeAffiliateLeagueName,
            }.Where(s => !string.IsNullOrWhiteSpace(s));
            var joined = string.Join(" – ", parts);
            return string.IsNullOrWhiteSpace(joined) ? "Home" : joined;
        }
    }

    /// <summary>
    /// Tab label for the Away tab: "AffiliateName – LeagueName"
    /// </summary>
    public string AwayTabLabel
    {
        // Same joining rule as the home label: a missing affiliate or league name is left out, and
        // if both are missing the label falls back to "Away".
        get
        {
            var parts = new[]
            {
                Fixture?.AwayAffiliateName,
                AwayAffiliateLeagueName,
            }.Where(s => !string.IsNullOrWhiteSpace(s));
            var joined = string.Join(" – ", parts);
            return string.IsNullOrWhiteSpace(joined) ? "Away" : joined;
        }
    }

    /// <summary>The member list for whichever tab is currently selected.</summary>
    public ObservableCollection<SelectableFixtureMember> CurrentMembers =>
        IsHomeTabVisible ? HomeMembers : AwayMembers;

    /// <summary>
    /// Allows one background sync at a time, so two delayed sync tasks never push rows and flip
    /// their flags at the same moment. Only the task started by TrySyncFixtureMembersAsync takes
    /// it.
    /// </summary>
    private readonly SemaphoreSlim _syncLock = new(1, 1);

    /// <summary>
    /// Receives the "fixtureId" navigation query value; the generated change hook starts a load for
    /// any positive id.
    /// </summary>
    [ObservableProperty]
    private int _fixtureId;

    /// <summary>
    /// Found among the current calendar season's fixtures by LoadAsync. While it is null, every
    /// command that needs it returns early.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FixtureDateText))]
    [NotifyPropertyChangedFor(nameof(HomeTabLabel))]
    [NotifyPropertyChangedFor(nameof(AwayTabLabel))]
    private SqliteFederationFixture? _fixture;
    /// <summary>
    /// Cleared at the start of each load and overwritten by commands with their outcome or error
    /// text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatusMessage))]
    private string _statusMessage = string.Empty;

    /// <summary>
    /// Guard against running twice: LoadAsync, RefreshFixtureMembersAsync, UseDefaultAsync and
    /// SuggestMembersAsync all return at once while it is true.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotBusy))]
    private bool _isBusy;

    // ── Home team members ────────────────────────────────────────────────────
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HomeMemberCount))]
    [NotifyPropertyChangedFor(nameof(CurrentMembers))]
    private ObservableCollection<SelectableFixtureMember> _homeMembers = [];

    // ── Away team members ────────────────────────────────────────────────────
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AwayMemberCount))]
    [NotifyPropertyChangedFor(nameof(CurrentMembers))]
    private ObservableCollection<SelectableFixtureMember> _awayMembers = [];

    /// <summary>
    /// 0 means Home and 1 means Away. Side-dependent commands read IsHomeTabVisible, so any value
    /// other than 0 makes them act on the away side.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsHomeTabVisible))]
    [NotifyPropertyChangedFor(nameof(IsAwayTabVisible))]
    [NotifyPropertyChangedFor(nameof(CanAddMember))]
    [NotifyPropertyChangedFor(nameof(HomeTabTextColor))]
    [NotifyPropertyChangedFor(nameof(AwayTabTextColor))]
    [NotifyPropertyChangedFor(nameof(CurrentMembers))]
    private int _selectedTabIndex;

    /// <summary>
    /// Edit right for the home side; CanAddMember pairs it with the Home tab, as IsAwayEditable is
    /// paired with the Away tab.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAddMember))]
    private bool _isEditable;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAddMember))]
    private bool _isAwayEditable;

    /// <summary>
    /// Mirrors the sign-off state computed in LoadAsync so the view can show it.
    /// </summary>
    [ObservableProperty]
    private bool _isSignedOff;

    // ── Home team league info ─────────────────────────────────────────────────
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HomeTabLabel))]
    private string _homeAffiliateLeagueName = string.Empty;

    /// <summary>
    /// Manager and coach names are set by LoadAsync and updated at once by SetManagerCoachCoreAsync
    /// after a popup choice, so the header changes without a reload.
    /// </summary>
    [ObservableProperty]
    private string _homeManagerFullname = string.Empty;

    [ObservableProperty]
    private string _homeCoachFullname = string.Empty;

    // ── Away team league info ──────────────────────────────────────────────────
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AwayTabLabel))]
    private string _awayAffiliateLeagueName = string.Empty;

    [ObservableProperty]
    private string _awayManagerFullname = string.Empty;

    [ObservableProperty]
    private string _awayCoachFullname = string.Empty;

    /// <summary>
    /// Per-member debounce tokens. When the stepper fires and the user already has a
    /// pending scores save queued, the token is cancelled and replaced. After 400 ms of
    /// stepper inactivity the DB write runs.
    /// </summary>
    private readonly Dictionary<int, CancellationTokenSource> _saveDebouncers = new();

    /// <summary>
    /// The connectivity subscription is made here; the handler below takes no action, because
    /// syncing starts from saves and commands.
    /// </summary>
    public AffiliateAdminFixtureDetailViewModel(
        ISqliteFederationFixtureService fixtureService,
        ISqliteAffiliateLeagueMemberService memberService,
        ISqliteFixtureMemberService fixtureMemberService,
        ISqliteAffiliateAdminService affiliateAdminService,
        ISqliteCalendarSeasonService calendarSeasonService,
        ISqliteCurrentSeasonMemberService currentSeasonMemberService,
        ISqliteAllCurrentSeasonMemberService allCurrentSeasonMemberService,
        ISqliteAffiliateLeagueService affiliateLeagueService,
        ISyncSqliteToSql_AffiliateLeagueMemberService syncLeagueMemberService,
        ISuggestFixtureMembersService suggestService,
        ISqliteEntityUpdateService entityUpdateService,
        IConnectivityService connectivityService,
        IDataSyncUpService dataSyncUpService,
        IAlertService alertService)
    {
        _fixtureService = fixtureService;
        _memberService = memberService;
        _fixtureMemberService = fixtureMemberService;
        _affiliateAdminService = affiliateAdminService;
        _calendarSeasonService = calendarSeasonService;
        _currentSeasonMemberService = currentSeasonMemberService;
        _allCurrentSeasonMemberService = allCurrentSeasonMemberService;
        _affiliateLeagueService = affiliateLeagueService;
        _syncLeagueMemberService = syncLeagueMemberService;
        _suggestService = suggestService;
        _entityUpdateService = entityUpdateService;
        _connectivityService = connectivityService;
        _dataSyncUpService = dataSyncUpService;
        _alertService = alertService;

        _connectivityService.ConnectivityChanged += OnConnectivityChanged;
    }

    private void OnConnectivityChanged(object? sender, bool isOnline)
    {
        // Nothing to auto-sync here — explicit Save/Suggest operations trigger sync.
    }

    /// <summary>
    /// Wraps a model with all callbacks wired. Called in both the refresh and suggest paths
    /// to keep wiring DRY.
    /// </summary>
    private SelectableFixtureMember WrapMember(SqliteFixtureMember m)
    {
        // Every wrapped row sends its saves through the per-member debounce rather than straight
        // to SaveMemberAsync. The returned task is discarded, so a failure shows up only as the
        // status message that SaveMemberAsync sets.
        return new SelectableFixtureMember(m)
        {
            RequestSave = item => _ = DebouncedSaveMemberAsync(item),
        };
    }

    /// <summary>
    /// Resets the per-member debounce timer and only fires the DB write after the user
    /// has been idle for 400 ms. Prevents a DB write on every stepper tick.
    /// </summary>
    private async Task DebouncedSaveMemberAsync(SelectableFixtureMember item)
    {
        // Keyed by FixtureMemberId, so rapid changes to one member collapse into a single write,
        // while different members each run their own timer.
        var key = item.Member.FixtureMemberId;

        // Cancelling the older token makes that earlier call's Task.Delay throw
        // OperationCanceledException, so the earlier call skips its save.
        if (_saveDebouncers.TryGetValue(key, out var existing))
        {
            existing.Cancel();
            existing.Dispose();
        }

        var cts = new CancellationTokenSource();
        _saveDebouncers[key] = cts;

        try
        {
            // For example, ticks at 0, 150 and 300 ms cancel the first two delays, and only the
            // third call writes, at about 700 ms.
            await Task.Delay(TimeSpan.FromMilliseconds(400), cts.Token);
            await SaveMemberAsync(item);
        }
        catch (OperationCanceledException)
        {
            // Expected — a new score arrived before the delay completed.
        }
        finally
        {
            // Removes the entry only if it still belongs to this call; a cancelled earlier call
            // finds the newer token stored and leaves it alone.
            if (_saveDebouncers.TryGetValue(key, out var stored) && ReferenceEquals(stored, cts))
            {
                _saveDebouncers.Remove(key);
            }
            cts.Dispose();
        }
    }

    /// <summary>
    /// Adds an unsynced change record for fixture members. After a successful background push,
    /// every unsynced record of this kind is marked as synced.
    /// </summary>
    private async Task TrackFixtureMemberChangeAsync()
    {
        await _entityUpdateService.AddAsync(new SqliteEntityUpdate
        {
            EntityUpdated = "SqliteFixtureMember",
            EntityUpdateDateTime = DateTime.UtcNow,
            IsSyncToSqlServerSuccess = false,
        });
    }

    /// <summary>
    /// Schedules a debounced (600 ms) background sync of fixture members for the given
    /// fixture + team side. Successive calls cancel any pending sync and restart the timer.
    /// Runs silently — no UI change on success.
    /// </summary>
    private void TrySyncFixtureMembersAsync(int fixtureId, bool isHome)
    {
        // The old token is cancelled before it is disposed, so a task still waiting on it leaves
        // through its cancellation path.
        _syncDebounceCts?.Cancel();
        _syncDebounceCts?.Dispose();

        var cts = new CancellationTokenSource();
        _syncDebounceCts = cts;

        // Runs on the thread pool, so this block never sets bindable properties. Failures are only
        // written to the console.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(600, cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // While offline the request is dropped, not queued. The rows keep SyncRequired true,
            // so a later push can still pick them up.
            if (!_connectivityService.IsOnline) return;

            await _syncLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Re-reads this side's rows from SQLite when the delay ends, so edits made during
                // the delay are part of the push.
                var allLocal = await _fixtureMemberService.GetByFixtureAsync(fixtureId, isHome).ConfigureAwait(false);
                var members = allLocal.ToList();
                var pushed = await _dataSyncUpService.SyncUpFixtureMembersAsync(members).ConfigureAwait(false);

                // Only after a successful push are the pushed rows cleared of SyncRequired and the
                // pending change records marked as synced.
                if (pushed)
                {
                    foreach (var m in members)
                    {
                        m.SyncRequired = false;
                        await _fixtureMemberService.UpdateAsync(m).ConfigureAwait(false);
                    }

                    // The filter matches by entity name alone, so it also marks pending fixture
                    // member records from other fixtures or sides.
                    var updates = (await _entityUpdateService.GetSqliteEntityUpdatesAsync().ConfigureAwait(false))
                        .Where(u => u.EntityUpdated == "SqliteFixtureMember" && u.IsSyncToSqlServerSuccess != true)
                        .ToList();
                    foreach (var u in updates)
                    {
                        u.IsSyncToSqlServerSuccess = true;
                        await _entityUpdateService.UpdateAsync(u).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[FixtureDetail] Background sync failed: {ex.Message}");
            }
            finally
            {
                _syncLock.Release();
            }
        });
    }

    /// <summary>
    /// Runs when the query property is applied; zero or negative ids leave the page empty, and the
    /// load runs without being awaited.
    /// </summary>
    partial void OnFixtureIdChanged(int value)
    {
        if (value > 0)
            _ = LoadAsync(value);
    }

    private async Task LoadAsync(int fixtureId)
    {
        // An id that arrives while a load is running is ignored, not queued.
        if (IsBusy) return;
        try
        {
            IsBusy = true;
            StatusMessage = string.Empty;

            // ── 1. Fixture header ──────────────────────────────────────────
            var calendarSeason = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
            // Without a current season, Fixture is not reassigned. It then stays null, and the
            // load stops, unless an earlier load already set it.
            if (calendarSeason != null)
            {
                var fixtures = await _fixtureService.GetFederationFixturesByCalendarSeasonAsync(
                    calendarSeason.CalendarSeasonId);
                Fixture = fixtures.FirstOrDefault(f => f.FederationFixtureId == fixtureId);
            }
            if (Fixture is null)
            {
                StatusMessage = "Fixture not found.";
                return;
            }

            var homeLeague = await _affiliateLeagueService
                .GetSqliteAffiliateLeagueByIdAsync(Fixture.AffiliateLeagueId_Home);
            var awayLeague = await _affiliateLeagueService
                .GetSqliteAffiliateLeagueByIdAsync(Fixture.AffiliateLeagueId_Away);

            // Genders are stored on SqliteAffiliateLeague, not SqliteFederationFixture.
            var homeGenderId = (Fixture.FederationFixtureGenderId ?? homeLeague?.GenderId) ?? 0;
            // A fixture-level gender, when set, applies to both sides; otherwise each side takes
            // its league's GenderId, and 0 means unknown. For example, a null fixture gender, a
            // home league with gender 2 and no away league give 2 and 0.
            var awayGenderId = (Fixture.FederationFixtureGenderId ?? awayLeague?.GenderId) ?? 0;

            // Fallback: if a league record wasn't synced (GenderId is still 0), try a local lookup.
            if (homeGenderId == 0 || awayGenderId == 0)
            {
                // The fallback looks for another local affiliate league record with the same
                // LeagueId and a non-zero gender; the first match wins. A side with no usable
                // league id keeps 0.
                var allLeagues = (await _affiliateLeagueService.GetAllSqliteAffiliateLeaguesAsync()).ToList();
                if (homeGenderId == 0)
                {
                    var leagueId = homeLeague?.LeagueId ?? Fixture.HomeLeagueId ?? 0;
                    if (leagueId > 0)
                        homeGenderId = allLeagues.FirstOrDefault(l => l.LeagueId == leagueId && l.GenderId != 0)?.GenderId ?? 0;
                }
                if (awayGenderId == 0)
                {
                    var leagueId = awayLeague?.LeagueId ?? Fixture.AwayLeagueId ?? 0;
                    if (leagueId > 0)
                        awayGenderId = allLeagues.FirstOrDefault(l => l.LeagueId == leagueId && l.GenderId != 0)?.GenderId ?? 0;
                }
            }

            // IsEditable = this user is an admin of the fixture's HOME AssociationFederationAffiliateId
            var isEditable = false;
            var isAwayEditable = false;
            var awayAffiliateId = 0;
            // The home affiliate comes from the fixture, else from the home league, else 0. Unlike
            // the away id, it is set the same way in both modes.
            var homeAffiliateId = Fixture.HomeAssociationFederationAffiliateId ?? homeLeague?.AssociationFederationAffiliateId ?? 0;
            // Either the numeric status or the status text, compared without regard to case, marks
            // the fixture as signed off. A signed-off fixture leaves both edit flags false in
            // either mode.
            var fixtureIsSignedOff = Fixture.FixtureStatusId == 4 ||
                                     string.Equals(Fixture.FixtureStatus, "SignedOff", StringComparison.OrdinalIgnoreCase);

            if (IsTechTableMode)
            {
                // Tech Table: always editable so members can be added pre-competition or during signoff.
                isEditable = !fixtureIsSignedOff;
                isAwayEditable = !fixtureIsSignedOff;
                // In tech table mode the away affiliate id is taken from the away league whether
                // or not the user administers it.
                awayAffiliateId = awayLeague?.AssociationFederationAffiliateId ?? 0;
            }
            else if (!fixtureIsSignedOff)
            {
                // In admin mode, edit rights need the user to administer the matching affiliate.
                // With no admin affiliates, both flags stay false and the away affiliate id stays
                // 0.
                var userAffiliates = (await _affiliateAdminService.GetSqliteAdminAffiliatesByUserAsync()).ToList();
                if (userAffiliates.Count > 0)
                {
                    if (Fixture.HomeAssociationFederationAffiliateId is not null)
                    {
                        var matchedHome = userAffiliates.FirstOrDefault(
                            a => a.AssociationFederationAffiliateId == Fixture.HomeAssociationFederationAffiliateId.Value);
                        // Home editing is checked only against the fixture's own home affiliate
                        // id, not against the league fallback used for homeAffiliateId, so a null
                        // fixture value leaves home read-only.
                        isEditable = matchedHome is not null;
                    }
                    // Enable away-team tab if this user is also an admin of the away leagues's affiliate
                    if (awayLeague is not null)
                    {
                        var matchedAway = userAffiliates.FirstOrDefault(
                            a => a.AssociationFederationAffiliateId == awayLeague.AssociationFederationAffiliateId);
                        isAwayEditable = matchedAway is not null;
                        awayAffiliateId = isAwayEditable ? awayLeague.AssociationFederationAffiliateId : 0;
                    }
                }
            }


            // Both sides are read before any seeding, so the emptiness checks below see what is
            // stored.
            var homeMembers = await GetFixtureMembersAsync(fixtureId, true);
            var awayMembers = await GetFixtureMembersAsync(fixtureId, false);

            // ── 4b. If fixture members are empty, fall back to AffiliateLeagueMember ───
            if (IsTechTableMode && homeMembers.Count == 0 && Fixture.AffiliateLeagueId_Home > 0)
            {
                // Seeding happens only in tech table mode, only for a side with no rows, and only
                // when its league has members. The side is then re-read so the collection shows
                // the stored rows; a null member result counts as empty.
                var leagueMembers = (await _memberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(Fixture.AffiliateLeagueId_Home))?.ToList() ?? new List<SqliteAffiliateLeagueMember>();
                if (leagueMembers.Count > 0)
                {
                    await _fixtureMemberService.SeedFromLeagueMembersAsync(fixtureId, true, leagueMembers);
                    homeMembers = await GetFixtureMembersAsync(fixtureId, true);
                }
            }
            if (IsTechTableMode && awayMembers.Count == 0 && Fixture.AffiliateLeagueId_Away > 0)
            {
                var leagueMembers = (await _memberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(Fixture.AffiliateLeagueId_Away))?.ToList() ?? new List<SqliteAffiliateLeagueMember>();
                if (leagueMembers.Count > 0)
                {
                    await _fixtureMemberService.SeedFromLeagueMembersAsync(fixtureId, false, leagueMembers);
                    awayMembers = await GetFixtureMembersAsync(fixtureId, false);
                }
            }

            // The names are collected in locals first and assigned to bindable properties only in
            // the main-thread block below.
            var homeManagerName = string.Empty;
            var homeCoachName = string.Empty;
            var awayManagerName = string.Empty;
            var awayCoachName = string.Empty;

            if (IsTechTableMode)
            {
                // An explicit manager or coach id on the fixture takes priority over the league's
                // stored name. An id not found among the current-season members gives an empty
                // name, with no fallback to the league.
                var allMembers = (await _allCurrentSeasonMemberService.GetAllMembersAsync()).ToList();

                if (Fixture.HomeTeamManagerMemberId is int hMgr)
                    homeManagerName = allMembers.FirstOrDefault(m => m.MemberId == hMgr)?.FullName ?? string.Empty;
                else
                    homeManagerName = homeLeague?.ManagerFullname ?? string.Empty;

                if (Fixture.HomeTeamCoachMemberId is int hCoach)
                    homeCoachName = allMembers.FirstOrDefault(m => m.MemberId == hCoach)?.FullName ?? string.Empty;
                else
                    homeCoachName = homeLeague?.CoachFullname ?? string.Empty;

                if (Fixture.AwayTeamManagerMemberId is int aMgr)
                    awayManagerName = allMembers.FirstOrDefault(m => m.MemberId == aMgr)?.FullName ?? string.Empty;
                else
                    awayManagerName = awayLeague?.ManagerFullname ?? string.Empty;

                if (Fixture.AwayTeamCoachMemberId is int aCoach)
                    awayCoachName = allMembers.FirstOrDefault(m => m.MemberId == aCoach)?.FullName ?? string.Empty;
                else
                    awayCoachName = awayLeague?.CoachFullname ?? string.Empty;
            }
            else
            {
                // Outside tech table mode the league's stored names are used, even when the
                // fixture carries its own manager or coach ids.
                homeManagerName = homeLeague?.ManagerFullname ?? string.Empty;
                homeCoachName = homeLeague?.CoachFullname ?? string.Empty;
                awayManagerName = awayLeague?.ManagerFullname ?? string.Empty;
                awayCoachName = awayLeague?.CoachFullname ?? string.Empty;
            }

            // Every bindable value and the id fields are set together on the main thread, so the
            // view gets one consistent update.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                IsSignedOff = fixtureIsSignedOff;
                IsEditable = isEditable;
                IsAwayEditable = isAwayEditable;
                _awayAffiliateId = awayAffiliateId;
                _homeAffiliateId = homeAffiliateId;

                _homeGenderId = homeGenderId;
                _awayGenderId = awayGenderId;

                // Each row is wrapped with its save callback and sorted by display name before the
                // collection is replaced.
                HomeMembers = new ObservableCollection<SelectableFixtureMember>(
                    homeMembers.Select(WrapMember).OrderBy(w => w.DisplayName));

                AwayMembers = new ObservableCollection<SelectableFixtureMember>(
                    awayMembers.Select(WrapMember).OrderBy(w => w.DisplayName));

                HomeAffiliateLeagueName = homeLeague?.AffiliateLeagueName ?? string.Empty;
                HomeManagerFullname = homeManagerName;
                HomeCoachFullname = homeCoachName;
                AwayAffiliateLeagueName = awayLeague?.AffiliateLeagueName ?? string.Empty;
                AwayManagerFullname = awayManagerName;
                AwayCoachFullname = awayCoachName;
            });
        }
        catch (Exception ex)
        {
            // A failure before the main-thread block leaves the previously shown lists and flags
            // as they were and only changes the status message.
            StatusMessage = $"Error loading fixture: {ex.Message}";
        }
        finally
        {
            // IsBusy is cleared on every exit, including the "Fixture not found." return.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Re-loads Home and Away member lists from the database without navigating away.
    /// Call this when returning from a member-selection page so the list is current.
    /// Skips silently if IsBusy is already true (a full LoadAsync is in progress).
    /// </summary>
    public async Task RefreshFixtureMembersAsync()
    {
        if (FixtureId == 0 || IsBusy) return;

        var homeMembers = await GetFixtureMembersAsync(FixtureId, true);
        var awayMembers = await GetFixtureMembersAsync(FixtureId, false);

        // Home and away are replaced one after the other, each in its own main-thread call.
        await RefreshMembersOnMainThreadAsync(true, homeMembers);
        await RefreshMembersOnMainThreadAsync(false, awayMembers);
    }

    private async Task<List<SqliteFixtureMember>> GetFixtureMembersAsync(int fixtureId, bool isHomeTeam)
    {
        var members = await _fixtureMemberService.GetByFixtureAsync(fixtureId, isHomeTeam);
        return members.ToList();
    }

    private async Task RefreshMembersOnMainThreadAsync(bool isHome, List<SqliteFixtureMember> members)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // A new collection is built and assigned instead of editing the old one, so the
            // generated setter raises the count label and CurrentMembers notifications. Each row
            // is wrapped again and gets a fresh save callback.
            var collection = new ObservableCollection<SelectableFixtureMember>(
                members.Select(WrapMember).OrderBy(w => w.DisplayName));

            if (isHome)
                HomeMembers = collection;
            else
                AwayMembers = collection;
        });
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Tab selection commands
    // ─────────────────────────────────────────────────────────────────────────

    [RelayCommand]
    private void SelectHomeTab() => SelectedTabIndex = 0;

    /// <summary>
    /// The tab commands only set the index; the generated setter raises the visibility, colour,
    /// CanAddMember and CurrentMembers notifications.
    /// </summary>
    [RelayCommand]
    private void SelectAwayTab() => SelectedTabIndex = 1;

    /// <summary>
    /// Replaces the current tab's member list with the league's default roster.
    /// </summary>
    [RelayCommand]
    private async Task UseDefaultAsync()
    {
        // Needs a loaded fixture and no running operation; the league chosen follows the side
        // captured below.
        if (Fixture is null || IsBusy) return;

        // The side is captured once, so switching tabs while the confirm dialog is open still acts
        // on the side chosen here.
        var isHome = IsHomeTabVisible;
        var leagueId = isHome ? Fixture.AffiliateLeagueId_Home : Fixture.AffiliateLeagueId_Away;

        try
        {
            IsBusy = true;

            // Confirm destructive replacement if there are already members
            var existing = (await _fixtureMemberService.GetByFixtureAsync(FixtureId, isHome)).ToList();
            if (existing.Count > 0)
            {
                // IsBusy is lowered while the dialog is open and raised again afterwards; on
                // cancel the method returns and the finally block clears it.
                IsBusy = false;
                var confirm = await _alertService.ConfirmAsync(
                    "⚠️ Overwrite Current Selection",
                    $"This will replace the current {existing.Count} member(s) with the default squad from the team roster. Continue?",
                    "Replace",
                    "Cancel");
                if (!confirm) return;
                IsBusy = true;
            }

            // A null roster is treated as empty.
            var leagueMembers = await _memberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(leagueId)
                                    ?? new List<SqliteAffiliateLeagueMember>();
            var defaults = leagueMembers.ToList();

            // Nothing is deleted when the roster is empty, so the current squad stays as it is.
            if (defaults.Count == 0)
            {
                StatusMessage = "No active league members found to use as default.";
                return;
            }

            // Old rows are soft-deleted one by one only after the roster is known to be non-empty,
            // and then the roster is seeded into this side.
            foreach (var m in existing)
                await _fixtureMemberService.SoftDeleteAsync(m.FixtureMemberId);

            await _fixtureMemberService.SeedFromLeagueMembersAsync(FixtureId, isHome, defaults);
            await TrackFixtureMemberChangeAsync();

            var members = (await _fixtureMemberService.GetByFixtureAsync(FixtureId, isHome)).ToList();
            await RefreshMembersOnMainThreadAsync(isHome, members);
            // Schedules the debounced push for this side after the main-thread refresh has
            // replaced the list.
            TrySyncFixtureMembersAsync(FixtureId, isHome);

            StatusMessage = $"Loaded {members.Count} default member(s) from the league roster.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to load default members: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Soft-deletes the current tab's members and re-seeds them with the members
    /// suggested for this league and side.
    /// </summary>
    [RelayCommand]
    private async Task SuggestMembersAsync()
    {
        if (Fixture is null || IsBusy) return;

        var isHome = IsHomeTabVisible;
        var leagueId = isHome ? Fixture.AffiliateLeagueId_Home : Fixture.AffiliateLeagueId_Away;

        try
        {
            IsBusy = true;

            // Suggestions need the current season id; without a current season, nothing is cleared
            // or seeded.
            var calendarSeason = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
            if (calendarSeason is null)
            {
                StatusMessage = "No active calendar season found.";
                return;
            }

            var suggested = (await _suggestService.SuggestAsync(
                FixtureId, leagueId, isHome, calendarSeason.CalendarSeasonId)).ToList();

            // The existing squad stays as it is when nothing is suggested, because clearing
            // happens only after this check.
            if (suggested.Count == 0)
            {
                StatusMessage = "No active league members found to suggest.";
                return;
            }

            // Soft-delete the existing members before re-seeding
            var toClear = (await _fixtureMemberService.GetByFixtureAsync(FixtureId, isHome)).ToList();
            // Clears the side's current rows by soft delete before the suggested members are
            // seeded.
            foreach (var m in toClear)
                await _fixtureMemberService.SoftDeleteAsync(m.FixtureMemberId);

            await _fixtureMemberService.SeedFromLeagueMembersAsync(FixtureId, isHome, suggested);

            var refreshed = await _fixtureMemberService.GetByFixtureAsync(FixtureId, isHome);
            var members = refreshed.ToList();
            await RefreshMembersOnMainThreadAsync(isHome, members);
            // The change record is added after the list has been refreshed on screen.
            await TrackFixtureMemberChangeAsync();

            StatusMessage = $"Suggested {members.Count} member(s) based on previous round — review and adjust as needed.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to suggest members: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Navigates to the member selection page for the currently visible tab,
    /// passing the affiliate, league and gender IDs of that team.
    /// </summary>
    [RelayCommand]
    private async Task ChooseMemberAsync()
    {
        // Returns without navigating when the fixture is missing or the side's league id is 0.
        // Outside tech table mode it also needs a non-zero affiliate id, which on the away side
        // means the user administers the away affiliate.
        if (Fixture is null) return;

        var isHome = IsHomeTabVisible;
        var home = isHome;
        var affiliateId = home ? _homeAffiliateId : _awayAffiliateId;
        var leagueId = home ? Fixture.AffiliateLeagueId_Home : Fixture.AffiliateLeagueId_Away;
        var genderId = home ? _homeGenderId : _awayGenderId;

        if (leagueId == 0)
            return;

        if (!IsTechTableMode && affiliateId == 0)
            return;

        if (IsTechTableMode)
        {
            var fixtureIdValue = FixtureId;
            var homeFlag = isHome;
            var affiliateIdValue = affiliateId;
            var leagueIdValue = leagueId;
            var genderIdValue = genderId;

            // The tech table page is reached by its type name and also receives the side's
            // affiliate name, with an empty string when it is null.
            await Shell.Current.GoToAsync(nameof(TechTableFixtureMemberSelectionPage), new System.Collections.Generic.Dictionary<string, object>
            {
                { "fixtureId", fixtureIdValue },
                { "isHomeTeam", homeFlag },
                { "affiliateId", affiliateIdValue },
                { "leagueId", leagueIdValue },
                { "genderId", genderIdValue },
                { "affiliateName", isHome ? (Fixture.HomeAffiliateName ?? string.Empty) : (Fixture.AwayAffiliateName ?? string.Empty) },
            });
        }
        else
        {
            // This route passes the mode flag as well, which is always false in this branch.
            await Shell.Current.GoToAsync("AffiliateAdminFixtureMemberSelectionPage", new System.Collections.Generic.Dictionary<string, object>
            {
                { "fixtureId", FixtureId },
                { "isHomeTeam", isHome },
                { "affiliateId", affiliateId },
                { "leagueId", leagueId },
                { "genderId", genderId },
                { "isTechTableMode", IsTechTableMode },
            });
        }
    }

    /// <summary>
    /// Navigates to the provision-player page for the
    /// currently-visible tab's affiliate.
    /// </summary>
    [RelayCommand]
    private async Task ProvisionPlayerAsync()
    {
        // Uses the same guards as ChooseMemberAsync, but both modes share one route and no
        // affiliate name is passed.
        if (Fixture is null) return;

        var isHome = IsHomeTabVisible;
        var home = isHome;
        var affiliateId = home ? _homeAffiliateId : _awayAffiliateId;
        var leagueId = home ? Fixture.AffiliateLeagueId_Home : Fixture.AffiliateLeagueId_Away;
        var genderId = home ? _homeGenderId : _awayGenderId;

        if (leagueId == 0)
            return;

        if (!IsTechTableMode && affiliateId == 0)
            return;

        // The target page gets the side's ids as they stand after LoadAsync; a gender id of 0
        // means no gender was resolved.
        await Shell.Current.GoToAsync("AffiliateAdminFixtureProvisionPlayerPage", new System.Collections.Generic.Dictionary<string, object>
        {
            { "fixtureId", FixtureId },
            { "isHomeTeam", isHome },
            { "affiliateId", affiliateId },
            { "leagueId", leagueId },
            { "genderId", genderId },
        });
    }

    /// <summary>
    /// Builds a candidate list, shows the selection popup, then writes the chosen manager or coach
    /// to the fixture and to the side's affiliate league.
    /// </summary>
    private async Task SetManagerCoachCoreAsync(bool isHome)
    {
        if (Fixture is null) return;

        // The league id comes from the side passed in, not from the selected tab.
        int leagueId = isHome ? Fixture.AffiliateLeagueId_Home : Fixture.AffiliateLeagueId_Away;

        try
        {
            IsBusy = true;

            // Build list of candidates
            List<SqliteAffiliateLeagueMember> allMembers;

            if (IsTechTableMode)
            {
                // Tech table candidates are all active current-season members, converted into
                // league member records that hold only id, name and active flag, so the popup
                // takes a single type. A null IsActive counts as inactive.
                var allOrganiser = (await _allCurrentSeasonMemberService.GetAllMembersAsync())
                    .Where(m => m.IsActive.GetValueOrDefault())
                    .OrderBy(m => m.FullName)
                    .ToList();
                allMembers = allOrganiser.Select(m => new SqliteAffiliateLeagueMember
                {
                    MemberId = m.MemberId,
                    MemberFullname = m.FullName,
                    IsActive = m.IsActive.GetValueOrDefault(),
                }).ToList();
            }
            else
            {
                var leagueMembers = await _memberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(leagueId);
                // Active league members only, sorted by MemberFullname, or by FullName when that
                // is blank.
                allMembers = leagueMembers
                    .Where(m => m.IsActive)
                    .OrderBy(m => string.IsNullOrWhiteSpace(m.MemberFullname) ? m.FullName : m.MemberFullname)
                    .ToList();
            }

            // Busy is cleared before any dialog, so the page is usable while the alert or popup is
            // open.
            IsBusy = false;

            // An empty candidate list shows an alert, and its wording depends on the mode.
            if (allMembers.Count == 0)
            {
                await _alertService.ShowAsync("No Members", IsTechTableMode
                    ? "No members found. Please ensure members have been synced."
                    : "No members found for this team.", "OK");
                return;
            }

            var teamLabel = isHome ? $"Home — {HomeAffiliateLeagueName}" : $"Away — {AwayAffiliateLeagueName}";
            var popup = new ManagerCoachSelectionPopup(allMembers, teamLabel);
            // A dismissed popup gives null and nothing is saved; the cast also gives null for any
            // other result type.
            var result = await Application.Current!.MainPage!.ShowPopupAsync(popup) as ManagerCoachSelectionResult;

            if (result is null) return;

            IsBusy = true;

            // Save to fixture
            if (Fixture is not null)
            {
                // Any role other than "Manager" is treated as coach, both on the fixture and on
                // the league.
                if (result.Role == "Manager")
                {
                    if (isHome) { Fixture.HomeTeamManagerMemberId = result.MemberV1Id; HomeManagerFullname = result.MemberFullname; }
                    else { Fixture.AwayTeamManagerMemberId = result.MemberV1Id; AwayManagerFullname = result.MemberFullname; }
                }
                else
                {
                    if (isHome) { Fixture.HomeTeamCoachMemberId = result.MemberV1Id; HomeCoachFullname = result.MemberFullname; }
                    else { Fixture.AwayTeamCoachMemberId = result.MemberV1Id; AwayCoachFullname = result.MemberFullname; }
                }

                // The fixture is saved locally and a change record added before any push, so an
                // offline or failed push leaves SyncRequired true for a later sync.
                Fixture.SyncRequired = true;
                await _fixtureService.UpdateAsync(Fixture);
                await _entityUpdateService.AddAsync(new SqliteEntityUpdate
                {
                    EntityUpdated = "SqliteFederationFixture",
                    EntityUpdateDateTime = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = false,
                });

                if (_connectivityService.IsOnline)
                {
                    // Unlike member saves, this push is not debounced; it is awaited right here.
                    var pushed = await _dataSyncUpService.SyncUpFederationFixturesAsync(
                        new List<SqliteFederationFixture> { Fixture });
                    if (pushed)
                    {
                        System.Console.WriteLine($"[SetManagerCoachCoreAsync] Fixture manager/coach synced to server successfully.");
                        Fixture.SyncRequired = false;
                        await _fixtureService.UpdateAsync(Fixture);

                        // All pending fixture change records are marked as synced, not only the
                        // one just added.
                        var pendingUpdates = (await _entityUpdateService.GetSqliteEntityUpdatesAsync())
                            .Where(u => u.EntityUpdated == "SqliteFederationFixture" && u.IsSyncToSqlServerSuccess != true)
                            .ToList();

                        foreach (var update in pendingUpdates)
                        {
                            update.IsSyncToSqlServerSuccess = true;
                            await _entityUpdateService.UpdateAsync(update);
                        }
                    }
                    else
                    {
                        System.Console.WriteLine($"[SetManagerCoachCoreAsync] Fixture sync failed. Will retry later.");
                    }
                }
                else
                {
                    System.Console.WriteLine($"[SetManagerCoachCoreAsync] Offline - fixture changes will sync when connection is restored.");
                }
            }

            // Also update the league model so the affiliate page and team history reflect the change.
            var league = await _affiliateLeagueService.GetSqliteAffiliateLeagueByIdAsync(leagueId);
            // The league update runs whether or not the fixture push worked. It is only flagged
            // for sync and saved locally, not pushed here.
            if (league is not null)
            {
                if (result.Role == "Manager")
                {
                    league.ManagerMemberId = result.MemberV1Id;
                    league.ManagerFullname = result.MemberFullname;
                }
                else
                {
                    league.CoachMemberId = result.MemberV1Id;
                    league.CoachFullname = result.MemberFullname;
                }
                league.SyncRequired = true;
                await _affiliateLeagueService.UpdateSqliteAffiliateLeagueAsync(league);
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error setting manager/coach: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Marks a fixture member row as dirty and schedules a background sync.
    /// Called by the ± steppers whenever scores change on a <see cref="SelectableFixtureMember"/>.
    /// </summary>
    private async Task SaveMemberAsync(SelectableFixtureMember item)
    {
        // A null item is ignored; errors from the write or the change record end up in the status
        // message.
        if (item is null) return;
        try
        {
            item.Member.SyncRequired = true;
            await _fixtureMemberService.UpdateAsync(item.Member);
            await TrackFixtureMemberChangeAsync();
            // Uses the member's own side flag instead of the selected tab, so a save that lands
            // after a tab switch still syncs the right side.
            TrySyncFixtureMembersAsync(FixtureId, item.Member.IsHomeTeam);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to save member: {ex.Message}";
        }
    }

    /// <summary>
    /// Soft-deletes the row after confirmation, removes it from the shown list and raises the count
    /// label, which removing from the collection alone would not refresh.
    /// </summary>
    [RelayCommand]
    private async Task DeleteHomeMemberAsync(SelectableFixtureMember item)
    {
        if (item is null) return;
        var confirm = await _alertService.ConfirmAsync("Remove Member", $"Remove {item.DisplayName} from the home team?", "Remove", "Cancel");
        if (!confirm) return;
        try
        {
            await _fixtureMemberService.SoftDeleteAsync(item.Member.FixtureMemberId);
            HomeMembers.Remove(item);
            OnPropertyChanged(nameof(HomeMemberCount));
            await TrackFixtureMemberChangeAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to remove member: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task DeleteAwayMemberAsync(SelectableFixtureMember item)
    {
        if (item is null) return;
        var confirm = await _alertService.ConfirmAsync("Remove Member", $"Remove {item.DisplayName} from the away team?", "Remove", "Cancel");
        if (!confirm) return;
        try
        {
            await _fixtureMemberService.SoftDeleteAsync(item.Member.FixtureMemberId);
            AwayMembers.Remove(item);
            OnPropertyChanged(nameof(AwayMemberCount));
            await TrackFixtureMemberChangeAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to remove member: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task DeleteCurrentMemberAsync(SelectableFixtureMember item)
    {
        if (item is null) return;
        // The side is read before the dialog, so the row is removed from the list that was showing
        // when the delete started.
        var isHome = IsHomeTabVisible;
        var side = isHome ? "home" : "away";
        var confirm = await _alertService.ConfirmAsync("Remove Member", $"Remove {item.DisplayName} from the {side} team?", "Remove", "Cancel");
        if (!confirm) return;
        try
        {
            await _fixtureMemberService.SoftDeleteAsync(item.Member.FixtureMemberId);
            // Only the matching side's count label is raised, since each label is computed from
            // its own collection.
            if (isHome) { HomeMembers.Remove(item); OnPropertyChanged(nameof(HomeMemberCount)); }
            else { AwayMembers.Remove(item); OnPropertyChanged(nameof(AwayMemberCount)); }
            await TrackFixtureMemberChangeAsync();
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to remove member: {ex.Message}";
        }
    }

    // ─────────────────────────────────────────────────────────────────────────
    // Navigation
    // ─────────────────────────────────────────────────────────────────────────

    [RelayCommand]
    private static async Task GoBackAsync()
    {
        // Pops one page off the Shell navigation stack.
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// Removes the row without a confirmation dialog and without adding a change record.
    /// </summary>
    [RelayCommand]
    private async Task RemoveMemberAsync(SelectableFixtureMember? selectable)
    {
        if (selectable is null) return;

        await _fixtureMemberService.SoftDeleteAsync(selectable.Member.FixtureMemberId);

        // The list is picked by membership: the home list if it holds the row, otherwise the away
        // list.
        if (HomeMembers.Contains(selectable))
            HomeMembers.Remove(selectable);
        else
            AwayMembers.Remove(selectable);
    }

    /// <summary>
    /// Thin command wrappers that fix the side, whatever tab is selected.
    /// </summary>
    [RelayCommand]
    private async Task SetHomeManagerCoachAsync() => await SetManagerCoachCoreAsync(isHome: true);

    [RelayCommand]
    private async Task SetAwayManagerCoachAsync() => await SetManagerCoachCoreAsync(isHome: false);
}
