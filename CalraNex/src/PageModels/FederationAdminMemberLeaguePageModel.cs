/*
 * Backs a federation admin screen that lists the members of one affiliate and one gender with
 * their league for the current season, and lets the admin change those leagues inline.
 * LoadDataAsync stores the season id and fills the affiliate picker from SQLite. Once both an
 * affiliate and a gender are chosen, LoadMembersAsync builds the league pickers from SQLite
 * leagues and then fetches members from SQL Server into the _allMembers cache. ApplyFilter builds
 * the visible Members collection from that cache, the league filter and the search text. Row edits
 * are written back through OnLeagueChangedAsync and OnPlayerNumberChangedAsync, which reuse the
 * stored season, affiliate and gender.
 */
namespace CalraNex.PageModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using CalraNex.Services;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Interfaces;

/// <summary>
/// MVVM PageModel for FederationAdminMemberLeagueManagement page
/// Allows federation admins to manage member league assignments with inline editing
/// Workflow: Select Affiliate → Select Gender → View/Edit Members
/// </summary>
public class FederationAdminMemberLeaguePageModel : INotifyPropertyChanged
{
    /// <summary>
    /// Member rows and both write-backs go through this SQL Server service. The SQLite services
    /// below only supply the season, the affiliates and the leagues used to build the pickers.
    /// </summary>
    private readonly IDirectSqlServerMemberLeagueService _directSqlServerMemberLeagueService;
    private readonly ISqliteAssociationFederationAffiliateService _sqliteAssociationFederationAffiliateService;
    private readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;
    private readonly ISqliteCalendarSeasonService _sqliteCalendarSeasonService;
    /// <summary>
    /// Consulted only at the start of a member load. The season and affiliate loads in
    /// LoadDataAsync run without it.
    /// </summary>
    private readonly IConnectivityService _connectivityService;
    private readonly IAlertService _alertService;

    /// <summary>
    /// Both selections must be non-null before a member load does anything. Each setter starts a
    /// load only when the other selection is already set.
    /// </summary>
    private AffiliateItem? _selectedAffiliate;
    private GenderItem? _selectedGender;
    /// <summary>
    /// Its AffiliateLeagueV1Id picks the mode in ApplyFilter: -1 shows every member, null shows
    /// unassigned members, and any other value shows one league.
    /// </summary>
    private LeagueSelectionItem? _selectedLeagueFilter;  // Filter by league
    private bool _isBusy;
    private bool _isLoadingMembers;
    /// <summary>
    /// Stays 0 until LoadDataAsync finds a current season. Member queries and both updates send
    /// whatever value it holds at the time.
    /// </summary>
    private int _calendarSeasonId;
    /// <summary>
    /// Every LoadMembersAsync call increments this counter. After each awaited fetch, a load
    /// compares its own number with the counter to learn whether a newer load has started since.
    /// </summary>
    private int _loadMembersVersion;

    // Backing fields for all properties
    private List<AffiliateItem> _affiliates = new();
    /// <summary>
    /// Filled in the constructor with fixed ids, 1 for Female and 2 for Male. These ids are
    /// compared with each league's GenderId and sent to SQL Server, so they have to match the ids
    /// stored in those records for any league or member to appear.
    /// </summary>
    private List<GenderItem> _genders = new();
    private List<LeagueSelectionItem> _leagues = new();
    /// <summary>
    /// Both collections are replaced on every member load and hold fresh sentinel entries each
    /// time. AvailableLeagues feeds every row's picker, and the filter collection feeds the league
    /// filter picker.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<LeagueSelectionItem> _availableLeagues = new();
    private System.Collections.ObjectModel.ObservableCollection<LeagueSelectionItem> _leagueFilter = new();
    private System.Collections.ObjectModel.ObservableCollection<MemberLeagueItem> _members = new();

    public FederationAdminMemberLeaguePageModel(
        IDirectSqlServerMemberLeagueService directSqlServerMemberLeagueService,
        ISqliteAssociationFederationAffiliateService sqliteAssociationFederationAffiliateService,
        ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
        ISqliteCalendarSeasonService sqliteCalendarSeasonService,
        IConnectivityService connectivityService,
        IAlertService alertService)
    {
        _directSqlServerMemberLeagueService = directSqlServerMemberLeagueService;
        _sqliteAssociationFederationAffiliateService = sqliteAssociationFederationAffiliateService;
        _sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;
        _sqliteCalendarSeasonService = sqliteCalendarSeasonService;
        _connectivityService = connectivityService;
        _alertService = alertService;

        // Initialize commands
        LoadDataCommand = new Command(async () => await LoadDataAsync());
        AddMemberCommand = new AsyncRelayCommand(OnAddMemberAsync);
        // Reruns LoadMembersAsync with the current selections. It returns at once if either
        // selection is missing, and it still rechecks connectivity and refetches both leagues and
        // members.
        RefreshCommand = new Command(async () => await LoadMembersAsync());

        // Initialize genders
        Genders = new List<GenderItem>
        {
            new() { GenderId = 1, GenderName = "Female" },
            new() { GenderId = 2, GenderName = "Male" }
        };
    }

    #region Properties

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// List of affiliates for the selector
    /// </summary>
    public List<AffiliateItem> Affiliates
    {
        get => _affiliates;
        private set
        {
            _affiliates = value;
            OnPropertyChanged(nameof(Affiliates));
        }
    }

    /// <summary>
    /// Currently selected affiliate
    /// </summary>
    public AffiliateItem? SelectedAffiliate
    {
        get => _selectedAffiliate;
        set
        {
            // Reference comparison, so choosing the same item again starts no reload. The two
            // derived flags are notified here because they have no setters of their own.
            if (_selectedAffiliate != value)
            {
                _selectedAffiliate = value;
                OnPropertyChanged(nameof(SelectedAffiliate));
                OnPropertyChanged(nameof(IsAffiliateSelected));
                OnPropertyChanged(nameof(CanLoadMembers));
                
                // A member load starts only once both an affiliate and a gender are chosen. The
                // task is started without waiting for it, so quickly changing either selector can
                // leave two loads running; only the most recently started load sets the lists.
                if (value != null && _selectedGender != null)
                {
                    _ = LoadMembersAsync();
                }
            }
        }
    }

    /// <summary>
    /// List of genders for the selector
    /// </summary>
    public List<GenderItem> Genders
    {
        get => _genders;
        private set
        {
            _genders = value;
            OnPropertyChanged(nameof(Genders));
        }
    }

    /// <summary>
    /// Currently selected gender
    /// </summary>
    public GenderItem? SelectedGender
    {
        get => _selectedGender;
        set
        {
            // Mirrors the affiliate setter. Choosing a gender after an affiliate is what triggers
            // the first member load.
            if (_selectedGender != value)
            {
                _selectedGender = value;
                OnPropertyChanged(nameof(SelectedGender));
                OnPropertyChanged(nameof(IsGenderSelected));
                OnPropertyChanged(nameof(CanLoadMembers));
                
                if (value != null && _selectedAffiliate != null)
                {
                    _ = LoadMembersAsync();
                }
            }
        }
    }

    /// <summary>
    /// All leagues for the selected affiliate and gender
    /// </summary>
    public List<LeagueSelectionItem> Leagues
    {
        get => _leagues;
        private set
        {
            // After a load this holds the sorted gender leagues plus a separate "-- None --" item
            // at index 0. Within this class it is read only while the two picker collections are
            // built.
            _leagues = value;
            OnPropertyChanged(nameof(Leagues));
        }
    }

    /// <summary>
    /// Available leagues for assignment (ObservableCollection for picker binding)
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<LeagueSelectionItem> AvailableLeagues
    {
        get => _availableLeagues;
        private set
        {
            // The collection is replaced and the change is notified before items are added. Later
            // adds raise collection-change events on the new instance the view is already bound
            // to.
            _availableLeagues = value;
            OnPropertyChanged(nameof(AvailableLeagues));
        }
    }

    /// <summary>
    /// Available leagues for filtering (ObservableCollection for picker binding)
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<LeagueSelectionItem> LeagueFilter
    {
        get => _leagueFilter;
        private set
        {
            _leagueFilter = value;
            OnPropertyChanged(nameof(LeagueFilter));
        }
    }

    /// <summary>
    /// Currently selected filter league
    /// </summary>
    public LeagueSelectionItem? SelectedLeagueFilter
    {
        get => _selectedLeagueFilter;
        set
        {
            // Reference comparison. Each load creates new filter items, so selecting the first one
            // after a reload always counts as a change and reruns ApplyFilter.
            if (_selectedLeagueFilter != value)
            {
                _selectedLeagueFilter = value;
                OnPropertyChanged(nameof(SelectedLeagueFilter));
                ApplyFilter();
            }
        }
    }

    /// <summary>
    /// List of members for the selected affiliate and gender
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<MemberLeagueItem> Members
    {
        get => _members;
        private set
        {
            // ApplyFilter replaces this collection as a whole rather than editing it in place, so
            // the view rebinds to each new filtered list.
            _members = value;
            OnPropertyChanged(nameof(Members));
        }
    }

    /// <summary>
    /// Indicates if data is loading
    /// </summary>
    public bool IsBusy
    {
        // Covers only the season and affiliate load. The member load uses IsLoadingMembers
        // instead.
        get => _isBusy;
        private set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    /// <summary>
    /// Indicates if members are loading
    /// </summary>
    public bool IsLoadingMembers
    {
        get => _isLoadingMembers;
        private set
        {
            _isLoadingMembers = value;
            OnPropertyChanged(nameof(IsLoadingMembers));
        }
    }

    /// <summary>
    /// Search text for filtering members
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            // Each change in the text refilters the cached members locally. No server call is
            // made.
            if (_searchText != value)
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                ApplyFilter();
            }
        }
    }
    private string _searchText = string.Empty;

    /// <summary>
    /// Indicates if affiliate is selected
    /// </summary>
    public bool IsAffiliateSelected => _selectedAffiliate != null;

    /// <summary>
    /// Indicates if gender is selected
    /// </summary>
    public bool IsGenderSelected => _selectedGender != null;

    /// <summary>
    /// Indicates if both selectors are ready to load members
    /// </summary>
    public bool CanLoadMembers => IsAffiliateSelected && IsGenderSelected;

    #endregion

    #region Commands

    public ICommand LoadDataCommand { get; }
    public ICommand AddMemberCommand { get; }
    public ICommand RefreshCommand { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Initialize page data and determine active season
    /// </summary>
    public async Task InitializeAsync()
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// Load all affiliates and determine active season
    /// </summary>
    private async Task LoadDataAsync()
    {
        try
        {
            IsBusy = true;

            // Get current season
            var currentSeasonId = await _sqliteCalendarSeasonService.GetCurrentCalendarSeasonAsync().ConfigureAwait(false);
            // The season is looked up first because its id is stored for later loads and updates.
            // If none is found, the affiliate picker stays as it was, and the finally block still
            // clears IsBusy after the alert.
            if (currentSeasonId == null)
            {
                await _alertService.ShowAsync("Error", "No active season found.", "OK");
                return;
            }

            _calendarSeasonId = currentSeasonId.Value;

            // Load all affiliates
            var affiliates = await _sqliteAssociationFederationAffiliateService.GetSqliteAssociationFederationAffiliatesAsync().ConfigureAwait(false);
            // The service rows can repeat an affiliate id, so grouping keeps one entry per id and
            // takes the name from the first row. For example, rows (5,"North"), (5,"North") and
            // (9,null) give "North" and "Unnamed Affiliate", which are then sorted by name.
            Affiliates = affiliates
                .GroupBy(a => a.AssociationFederationAffiliateId)
                .Select(g => new AffiliateItem
                {
                    AssociationFederationAffiliateId = g.Key,
                    AffiliateName = g.First().Name ?? "Unnamed Affiliate"
                })
                .OrderBy(a => a.AffiliateName)
                .ToList();
        }
        catch (Exception ex)
        {
            // Failures are logged and reported with a generic alert. Affiliates keeps whatever
            // list it held before.
            System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] Error loading data: {ex.Message}");
            await _alertService.ShowAsync("Error", "Failed to load data.", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Load members for selected affiliate and gender
    /// </summary>
    private async Task LoadMembersAsync()
    {
        // The setters already check both selections, but RefreshCommand can call this method with
        // either one missing.
        if (_selectedAffiliate == null || _selectedGender == null)
            return;

        // For example, load A takes version 1, then a selector change starts load B with version
        // 2. When A's league fetch returns, 1 != 2, so A exits without touching any list, and its
        // finally block leaves IsLoadingMembers on for B.
        var loadVersion = ++_loadMembersVersion;

        try
        {
            IsLoadingMembers = true;

            // Check connectivity
            var isOnline = await _connectivityService.IsServerOnlineAsync();
            // The check runs before the SQLite league read as well. An offline attempt therefore
            // leaves the pickers and the member list from the previous load unchanged.
            if (!isOnline)
            {
                await _alertService.ShowAsync("Offline", "Internet connection required to load members.", "OK");
                return;
            }

            // Load all leagues for affiliate first
            var allLeagues = await _sqliteAffiliateLeagueService.GetSqliteAffiliateLeaguesFromSqliteAsync(_selectedAffiliate.AssociationFederationAffiliateId);
            // A superseded load stops here. Otherwise only leagues whose GenderId matches the
            // selected gender and whose IsActive is true go on to the pickers.
            if (loadVersion != _loadMembersVersion)
                return;
            
            // Filter leagues by selected gender AND active status
            var genderLeagues = allLeagues
                .Where(l => l.GenderId == _selectedGender.GenderId && l.IsActive)
                .ToList();

            // Set up the dropdown items before loading members
            // This ensures members can reference the same instances in AvailableLeagues

            // Store leagues for later use
            Leagues = genderLeagues
                .Select(l => new LeagueSelectionItem
                {
                    AffiliateLeagueV1Id = l.AffiliateLeagueV1Id,
                    LeagueName = l.AffiliateLeagueName ?? "Unnamed League"
                })
                .OrderBy(l => l.LeagueName)
                .ToList();

            // Create AvailableLeagues with "-- None --" as the first item
            AvailableLeagues = new System.Collections.ObjectModel.ObservableCollection<LeagueSelectionItem>();
            // The null-id "-- None --" item means no assignment. It sits first so that the First()
            // fallbacks used for member rows and reverts land on it. The league items added after
            // it are the same instances stored in Leagues, sorted by name.
            AvailableLeagues.Add(new LeagueSelectionItem 
            { 
                AffiliateLeagueV1Id = null, 
                LeagueName = "-- None --" 
            });

            foreach (var league in Leagues)
            {
                AvailableLeagues.Add(league);
                System.Console.WriteLine($"✅ Added to AvailableLeagues: {league.LeagueName} (ID: {league.AffiliateLeagueV1Id})");
            }

            System.Console.WriteLine($"📋 AvailableLeagues now has {AvailableLeagues.Count} items");

            // Setup the filter picker ItemsSource with "-- All --" first
            LeagueFilter = new System.Collections.ObjectModel.ObservableCollection<LeagueSelectionItem>();
            LeagueFilter.Add(new LeagueSelectionItem { AffiliateLeagueV1Id = -1, LeagueName = "-- All --" });      // ALL option (special value -1)
            LeagueFilter.Add(new LeagueSelectionItem { AffiliateLeagueV1Id = null, LeagueName = "-- None --" });   // NONE option (no league assignment)

            foreach (var league in Leagues)
            {
                LeagueFilter.Add(league);
                System.Console.WriteLine($"🔍 Added to LeagueFilter: {league.LeagueName} (ID: {league.AffiliateLeagueV1Id})");
            }

            // The first LeagueFilter entry is the -1 "-- All --" item. Selecting it runs
            // ApplyFilter straight away over _allMembers, which still holds the previous load's
            // members until the fetch below replaces them.
            System.Console.WriteLine($"📋 LeagueFilter now has {LeagueFilter.Count} items");

            // Set the selected filter to "-- All --"
            SelectedLeagueFilter = LeagueFilter.First();

            // Also add "-- None --" at the beginning of Leagues so it's available
            var noneInLeagues = new LeagueSelectionItem { AffiliateLeagueV1Id = null, LeagueName = "-- None --" };
            // This is inserted after both pickers are filled, so this third "-- None --" object
            // exists only in Leagues.
            Leagues.Insert(0, noneInLeagues);

            // Load members after the dropdown is set up - so they can use the same instances
            var members = await _directSqlServerMemberLeagueService.GetMembersByAffiliateAndGenderAsync(
                _selectedAffiliate.AssociationFederationAffiliateId,
                _selectedGender.GenderId,
                _calendarSeasonId
            );
            // The second check drops the results of a superseded load before _allMembers is
            // replaced.
            if (loadVersion != _loadMembersVersion)
                return;

            _allMembers = members
                .Select(m =>
                {
                    // An id of 0 is treated as no assignment, for both the league and the
                    // league-member record. A 0 becomes null so that it matches the null "-- None
                    // --" picker item and the None filter, while 12 stays 12.
                    var leagueId = m.AffiliateLeagueV1Id != 0 ? (int?)m.AffiliateLeagueV1Id : null;

                    // Log what SQL Server returned for AffiliateLeagueMemberV1Id
                    var leagueMemberRecordId = m.AffiliateLeagueMemberV1Id != 0 ? (int?)m.AffiliateLeagueMemberV1Id : null;
                    System.Console.WriteLine($"🔄 Processing member: {m.MemberFullname}, AffiliateLeagueV1Id={m.AffiliateLeagueV1Id}, LeagueId={(leagueId?.ToString() ?? "NULL")}, AffiliateLeagueMemberV1Id={m.AffiliateLeagueMemberV1Id}, LeagueMemberRecordId={(leagueMemberRecordId?.ToString() ?? "NULL")}");

                    // Every row references the single shared AvailableLeagues collection, so all
                    // row pickers list the same instances that SelectedLeague is matched against
                    // below.
                    var item = new MemberLeagueItem
                    {
                        MemberId = m.MemberId ?? 0,
                        MemberCode = m.MemberCode ?? "",
                        MemberFullName = m.MemberFullname ?? "",
                        MemberEmail = m.Email ?? "",
                        Cellphone = m.Cellphone ?? "",
                        CurrentLeagueId = leagueId,
                        CurrentLeagueName = m.AffiliateLeagueName ?? "None",
                        AffiliateLeagueMemberV1Id = leagueMemberRecordId,
                        PlayerNumber = m.PlayerNumber ?? "",
                        AvailableLeagues = AvailableLeagues
                    };

                    // Find the matching league instance in AvailableLeagues by ID
                    // This ensures the picker's SelectedItem can find the correct object
                    // Always find a match, even if it's just "None" (which has null ID)
                    item.SelectedLeague = AvailableLeagues.FirstOrDefault(l =>
                        l.AffiliateLeagueV1Id == leagueId) ?? AvailableLeagues.First();

                    // When the member's league is not among the active gender leagues, the match
                    // above fails and the picker shows "-- None --". CurrentLeagueId still keeps
                    // the original id, for example 12, so the league filter still counts the
                    // member under 12.
                    System.Console.WriteLine($"  ✅ Member {item.MemberFullName}: CurrentLeagueId={(item.CurrentLeagueId?.ToString() ?? "NULL")}, AffiliateLeagueMemberV1Id={(item.AffiliateLeagueMemberV1Id?.ToString() ?? "NULL")}, SelectedLeague={item.SelectedLeague?.LeagueName ?? "NULL"}");

                    return item;
                })
                .ToList();

            // The ApplyFilter call below publishes the new cache through the current league filter
            // and search text.
            System.Console.WriteLine($"📊 Loaded {_allMembers.Count} members with {AvailableLeagues.Count} leagues available");
            // Diagnostic: Show first few members' league data
            foreach (var m in _allMembers.Take(3))
            {
                System.Console.WriteLine($"  👤 {m.MemberFullName}: CurrentLeagueId={m.CurrentLeagueId?.ToString() ?? "NULL"}, SelectedLeague={m.SelectedLeague?.LeagueName ?? "NULL"}, AvailableLeagues={m.AvailableLeagues?.Count ?? 0} items");
            }

            // Apply filter (which includes league filter)
            ApplyFilter();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] Error loading members: {ex.Message}");
            await _alertService.ShowAsync("Error", $"Failed to load members: {ex.Message}", "OK");
        }
        finally
        {
            // Only the newest load clears the indicator. A superseded load returning earlier must
            // not hide the spinner while the newer one is still running.
            if (loadVersion == _loadMembersVersion)
                IsLoadingMembers = false;
        }
    }

    /// <summary>
    /// Cache of all loaded members (before filter applied)
    /// </summary>
    private List<MemberLeagueItem> _allMembers = new();

    /// <summary>
    /// Apply search and league filter to members list
    /// </summary>
    private void ApplyFilter()
    {
        // _allMembers holds the unfiltered result of the last completed load. The query is built
        // lazily and runs at ToList, apart from the counts logged in the None branch.
        var filtered = _allMembers.AsEnumerable();

        // Apply league filter first
        if (_selectedLeagueFilter != null)
        {
            if (_selectedLeagueFilter.AffiliateLeagueV1Id == -1)
            {
                // "-- All --" selected: show all members
                System.Console.WriteLine($"🔍 Filter: Showing ALL members");
            }
            else if (_selectedLeagueFilter.AffiliateLeagueV1Id == null)
            {
                // "-- None --" selected: show only members with NO league assignment
                System.Console.WriteLine($"🔍 Filter: Showing members with NO league assignment");
                var beforeCount = filtered.Count();
                // Matches members whose league id came back as 0 or null, since both were mapped
                // to null during the load.
                filtered = filtered.Where(m => m.CurrentLeagueId == null);
                var afterCount = filtered.Count();
                System.Console.WriteLine($"   Members before filter: {beforeCount}, after filter: {afterCount}");
                System.Console.WriteLine($"   All member league IDs: {string.Join(", ", _allMembers.Select(m => m.CurrentLeagueId?.ToString() ?? "NULL"))}");
            }
            else
            {
                // Specific league selected: show only members in that league
                System.Console.WriteLine($"🔍 Filter: Showing members in league {_selectedLeagueFilter.LeagueName} (ID: {_selectedLeagueFilter.AffiliateLeagueV1Id})");
                // Compares int? values, so a filter of 12 keeps members whose CurrentLeagueId is
                // 12, including those whose row picker fell back to "-- None --".
                filtered = filtered.Where(m => m.CurrentLeagueId == _selectedLeagueFilter.AffiliateLeagueV1Id);
            }
        }

        // Apply search filter
        if (!string.IsNullOrWhiteSpace(_searchText))
        {
            // Whitespace-only text skips the search, and the search is combined with the league
            // filter, so a member must pass both.
            var searchLower = _searchText.ToLowerInvariant();
            // Each field is a case-insensitive substring match, so "SMI" matches "Smith". A member
            // is kept if any one of the four fields matches.
            filtered = filtered.Where(m =>
                (m.MemberFullName?.Contains(searchLower, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (m.MemberEmail?.Contains(searchLower, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (m.MemberCode?.Contains(searchLower, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (m.Cellphone?.Contains(searchLower, StringComparison.OrdinalIgnoreCase) ?? false)
            );
        }

        var filteredList = filtered.ToList();
        System.Console.WriteLine($"📋 ApplyFilter result: {filteredList.Count} members");
        // The rows are the same objects as in the cache, so edits made on visible rows persist
        // across later filter changes.
        Members = new System.Collections.ObjectModel.ObservableCollection<MemberLeagueItem>(filteredList);
    }

    /// <summary>
    /// Called when a member's league selection changes - updates database immediately
    /// </summary>
    public async Task OnLeagueChangedAsync(MemberLeagueItem member, LeagueSelectionItem newLeague)
    {
        // Writes one member's league choice straight to SQL Server. The local row fields change
        // only after the service reports success. The entry logging is null-safe, so it runs
        // before the guard below.
        System.Console.WriteLine($"📝 [OnLeagueChangedAsync] CALLED");
        System.Console.WriteLine($"   Member: {member?.MemberFullName ?? "NULL"}");
        System.Console.WriteLine($"   MemberId: {member?.MemberId ?? 0}");
        System.Console.WriteLine($"   CurrentLeagueId: {member?.CurrentLeagueId?.ToString() ?? "NULL"}");
        System.Console.WriteLine($"   AffiliateLeagueMemberV1Id: {member?.AffiliateLeagueMemberV1Id?.ToString() ?? "NULL"}");
        System.Console.WriteLine($"   NewLeague: {newLeague?.LeagueName ?? "NULL"} (ID: {newLeague?.AffiliateLeagueV1Id?.ToString() ?? "NULL"})");
        System.Console.WriteLine($"   SelectedAffiliate: {_selectedAffiliate?.AffiliateName ?? "NULL"} (ID: {_selectedAffiliate?.AssociationFederationAffiliateId ?? 0})");
        System.Console.WriteLine($"   SelectedGender: {_selectedGender?.GenderName ?? "NULL"} (ID: {_selectedGender?.GenderId ?? 0})");
        System.Console.WriteLine($"   CalendarSeasonId: {_calendarSeasonId}");
        
        if (_selectedAffiliate == null || _selectedGender == null || member == null)
        {
            System.Console.WriteLine($"   ❌ Missing required data - aborting");
            return;
        }

        try
        {
            // Choosing "-- None --" sends a null league id. The member's existing record id, which
            // is null when no record exists yet, is passed along with it.
            var newLeagueId = newLeague?.AffiliateLeagueV1Id;
            System.Console.WriteLine($"   Calling UpdateMemberLeagueAssignmentAsync...");
            var result = await _directSqlServerMemberLeagueService.UpdateMemberLeagueAssignmentAsync(
                member.MemberId,
                member.AffiliateLeagueMemberV1Id, // Pass existing record ID (null if new)
                newLeagueId,
                _selectedAffiliate.AssociationFederationAffiliateId,
                _selectedGender.GenderId,
                _calendarSeasonId
            ).ConfigureAwait(false);

            System.Console.WriteLine($"   Update result: {(result.Success ? "✅ SUCCESS" : "❌ FAILED")}");
            System.Console.WriteLine($"   New/Updated AffiliateLeagueMemberV1Id: {(result.AffiliateLeagueMemberV1Id?.ToString() ?? "NULL")}");
            
            if (result.Success)
            {
                // Storing the returned record id means the member's next change sends that id
                // instead of null.
                member.CurrentLeagueId = newLeagueId;
                member.CurrentLeagueName = newLeague?.LeagueName ?? "None";
                member.AffiliateLeagueMemberV1Id = result.AffiliateLeagueMemberV1Id; // Update with returned ID
                System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] League updated for {member.MemberFullName}, AffiliateLeagueMemberV1Id now: {(member.AffiliateLeagueMemberV1Id?.ToString() ?? "NULL")}");
            }
            else
            {
                // CurrentLeagueId still holds the last saved league, so the picker is matched back
                // to it, or to "-- None --" if no match exists. No alert is shown on this path.
                System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] Failed to update league for {member.MemberFullName}");
                // Revert selection on failure
                member.SelectedLeague = AvailableLeagues.FirstOrDefault(l =>
                    l.AffiliateLeagueV1Id == member.CurrentLeagueId) ?? AvailableLeagues.First();
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] Error updating league: {ex.Message}");
            // Revert selection on error
            if (member != null)
            {
                // Exceptions revert the picker in the same way, again without an alert.
                member.SelectedLeague = AvailableLeagues.FirstOrDefault(l =>
                    l.AffiliateLeagueV1Id == member.CurrentLeagueId) ?? AvailableLeagues.First();
            }
        }
    }

    /// <summary>
    /// Called when Add Member button is clicked
    /// </summary>
    private async Task OnAddMemberAsync()
    {
        try
        {
            // A missing selection is sent as 0 in the query string.
            var affiliateId = _selectedAffiliate?.AssociationFederationAffiliateId ?? 0;
            var genderId = _selectedGender?.GenderId ?? 0;

            await Shell.Current.GoToAsync($"federationadminprovisionmember?affiliateId={affiliateId}&genderId={genderId}");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] Error navigating to provision member: {ex.Message}");
            await _alertService.ShowAsync("Error", "Failed to navigate to provision member page.", "OK");
        }
    }

    /// <summary>
    /// Called when player number is modified in the table
    /// Updates database immediately
    /// </summary>
    public async Task OnPlayerNumberChangedAsync(MemberLeagueItem member, string newPlayerNumber)
    {
        System.Console.WriteLine($"📝 [OnPlayerNumberChangedAsync] CALLED");
        System.Console.WriteLine($"   Member: {member?.MemberFullName ?? "NULL"}");
        System.Console.WriteLine($"   MemberId: {member?.MemberId ?? 0}");
        System.Console.WriteLine($"   CurrentPlayerNumber: {member?.PlayerNumber ?? "NULL"}");
        System.Console.WriteLine($"   NewPlayerNumber: {newPlayerNumber ?? "NULL"}");
        System.Console.WriteLine($"   CalendarSeasonId: {_calendarSeasonId}");

        if (member == null)
        {
            System.Console.WriteLine($"   ❌ Member is null - aborting");
            return;
        }

        try
        {
            System.Console.WriteLine($"   Calling UpdatePlayerNumberAsync...");
            // The update is keyed by the league currently chosen in the row's picker, which is
            // null for "-- None --". Blank or whitespace-only text is sent as null, and a false
            // result is reported as needing a league assignment first.
            var result = await _directSqlServerMemberLeagueService.UpdatePlayerNumberAsync(
                member.MemberId,
                member.SelectedLeague.AffiliateLeagueV1Id,
                string.IsNullOrWhiteSpace(newPlayerNumber) ? null : newPlayerNumber,
                _calendarSeasonId
            ).ConfigureAwait(false);

            System.Console.WriteLine($"   Update result: {(result ? "✅ SUCCESS" : "❌ FAILED")}");
            if (result)
            {
                System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] Player number updated for {member.MemberFullName}");
            }
            else
            {
                System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] Failed to update player number for {member.MemberFullName}");
                await _alertService.ShowAsync("Error", "Failed to update player number. Member must be assigned to a league first.", "OK");
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[FederationAdminMemberLeaguePageModel] Error updating player number: {ex.Message}");
            await _alertService.ShowAsync("Error", $"Failed to update player number: {ex.Message}", "OK");
        }
    }

    /// <summary>
    /// Helper method for PropertyChanged notification
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // Raised on whatever thread sets the property. The setters in this class pass nameof
        // explicitly rather than relying on CallerMemberName.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
