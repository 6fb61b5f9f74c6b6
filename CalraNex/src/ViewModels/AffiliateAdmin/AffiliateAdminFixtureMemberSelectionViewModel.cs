/*
 * Lets a user pick members to add to one side of a fixture. Shell navigation supplies the fixture,
 * side, affiliate, league, gender and tech-table mode as query values. LoadMembersAsync fills
 * Members from local SQLite, leaving out anyone already on the fixture. Each replacement of
 * Members, or any change to SearchText or SelectedSortIndex, rebuilds FilteredMembers. The assign
 * command inserts the selected rows, records an entity update and starts a background sync-up when
 * the device is online. IsNotBusy is derived from IsBusy, so every change to IsBusy is followed by
 * an explicit notification for IsNotBusy.
 */
#nullable enable
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;

namespace CalraNex.ViewModels.AffiliateAdmin;

[QueryProperty(nameof(FixtureId), "fixtureId")]
[QueryProperty(nameof(IsHomeTeam), "isHomeTeam")]
[QueryProperty(nameof(AffiliateId), "affiliateId")]
[QueryProperty(nameof(LeagueId), "leagueId")]
[QueryProperty(nameof(GenderId), "genderId")]
[QueryProperty(nameof(IsTechTableMode), "isTechTableMode")]
public partial class AffiliateAdminFixtureMemberSelectionViewModel : ObservableObject
{
    /// <summary>
    /// Data, session, connectivity and alert services come in through the constructor and are only
    /// read afterwards.
    /// </summary>
    private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
    private readonly ISqliteAffiliateMemberService _sqliteAffiliateMemberService;
    private readonly ISqliteFixtureMemberService _fixtureMemberService;
    private readonly ICurrentSessionService _currentSessionService;
    private readonly ISqliteEntityUpdateService _entityUpdateService;
    private readonly IConnectivityService _connectivityService;
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly IAlertService _alertService;

    /// <summary>
    /// These six values are set through the QueryProperty attributes on the class when Shell
    /// navigates here, before LoadMembersAsync is expected to run.
    /// </summary>
    [ObservableProperty] private int _fixtureId;
    [ObservableProperty] private bool _isHomeTeam;
    [ObservableProperty] private int _affiliateId;
    [ObservableProperty] private int _leagueId;
    [ObservableProperty] private int _genderId;
    [ObservableProperty] private bool _isTechTableMode;
    [ObservableProperty] private bool _isBusy;
    /// <summary>
    /// Holds the full eligible list. Assigning a new collection runs OnMembersChanged, which
    /// refilters. Removing items in place does not, so callers that remove items must call
    /// ApplyFilterAndSort themselves.
    /// </summary>
    [ObservableProperty] private ObservableCollection<SqliteAffiliateLeagueMember> _members = new();

    /// <summary>
    /// Changes to the contents of this list raise no notifications. Only assigning a new list
    /// through the setter refreshes HasSelection and the two selection labels.
    /// </summary>
    private List<SqliteAffiliateLeagueMember> _selectedMembers = new();
    public List<SqliteAffiliateLeagueMember> SelectedMembers
    {
        get => _selectedMembers;
        set
        {
            _selectedMembers = value;
            OnPropertyChanged(nameof(SelectedMembers));
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(SelectionCountLabel));
            OnPropertyChanged(nameof(AddSelectedLabel));
        }
    }

    private string _searchText = string.Empty;
    public string SearchText
    {
        get => _searchText;
        // SetProperty returns false when the text is unchanged, so the list is refiltered only on
        // a real change.
        set { if (SetProperty(ref _searchText, value)) ApplyFilterAndSort(); }
    }

    private int _selectedSortIndex;
    public int SelectedSortIndex
    {
        get => _selectedSortIndex;
        set { if (SetProperty(ref _selectedSortIndex, value)) ApplyFilterAndSort(); }
    }

    /// <summary>
    /// The array index is what SelectedSortIndex holds. ApplyFilterAndSort maps 0 to name
    /// ascending, 1 to name descending, 2 to code ascending and 3 to code descending. Any other
    /// index falls back to name ascending.
    /// </summary>
    public string[] SortOptions { get; } = new[] { "Name (A-Z)", "Name (Z-A)", "Code (A-Z)", "Code (Z-A)" };

    private ObservableCollection<SqliteAffiliateLeagueMember> _filteredMembers = new();
    public ObservableCollection<SqliteAffiliateLeagueMember> FilteredMembers
    {
        get => _filteredMembers;
        // MemberCountLabel is computed from this collection's count, so it is raised here. For
        // example, 12 filtered members give "12 eligible member(s)".
        private set { SetProperty(ref _filteredMembers, value); OnPropertyChanged(nameof(MemberCountLabel)); }
    }

    public bool HasSelection => SelectedMembers.Count > 0;
    public bool IsNotBusy => !IsBusy;
    public string MemberCountLabel => $"{FilteredMembers.Count} eligible member(s)";
    public string SelectionCountLabel => SelectedMembers.Count > 0 ? $"{SelectedMembers.Count} member(s) selected" : string.Empty;
    public string AddSelectedLabel => SelectedMembers.Count > 0 ? $"Add Selected ({SelectedMembers.Count})" : "Add Selected";
    /// <summary>
    /// A GenderId of 1 shows "Female" and 2 shows "Male". Any other value, including 0, shows "All
    /// Genders".
    /// </summary>
    public string GenderLabel => GenderId switch { 1 => "Female", 2 => "Male", _ => "All Genders" };

    public AffiliateAdminFixtureMemberSelectionViewModel(
        ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
        ISqliteAffiliateMemberService sqliteAffiliateMemberService,
        ISqliteFixtureMemberService fixtureMemberService,
        ICurrentSessionService currentSessionService,
        ISqliteEntityUpdateService entityUpdateService,
        IConnectivityService connectivityService,
        IDataSyncUpService dataSyncUpService,
        IAlertService alertService)
    {
        _sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
        _sqliteAffiliateMemberService = sqliteAffiliateMemberService;
        _fixtureMemberService = fixtureMemberService;
        _currentSessionService = currentSessionService;
        _entityUpdateService = entityUpdateService;
        _connectivityService = connectivityService;
        _dataSyncUpService = dataSyncUpService;
        _alertService = alertService;
    }

    /// <summary>
    /// Returns without loading if a load is already running, or if both AffiliateId and LeagueId
    /// are 0. There is no catch block, so query errors reach the caller once the finally block has
    /// cleared the busy flag.
    /// </summary>
    public async Task LoadMembersAsync()
    {
        if (IsBusy) return;
        if (AffiliateId == 0 && LeagueId == 0) return;
        IsBusy = true;
        OnPropertyChanged(nameof(IsNotBusy));
        try
        {
            // The session is loaded only when no season is known yet, because the affiliate member
            // query needs the season id.
            if (_currentSessionService.CurrentCalendarSeasonId == 0)
                await _currentSessionService.LoadAsync().ConfigureAwait(false);
            
            var seasonId = _currentSessionService.CurrentCalendarSeasonId;

            // These are the members already on this fixture side. Both branches exclude them by
            // matching AffiliateMemberV1Id.
            var currentMembersOnFixture = await _fixtureMemberService.GetByFixtureAsync(FixtureId, IsHomeTeam).ConfigureAwait(false);
            var membersAlreadyOnFixture = currentMembersOnFixture; 

            // Tech-table mode merges league members with affiliate members not already on the
            // league list. For example, if the league has ids 5 and 7, the affiliate has 5 and 9,
            // and 7 is on the fixture, the result is league member 5 plus affiliate member 9.
            if (IsTechTableMode)
            {
                var techMembers = await _sqliteAffiliateLeagueMemberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(LeagueId).ConfigureAwait(false);
                
                var leagueMembers = techMembers
                    .Where(m => !membersAlreadyOnFixture.Any(f => f.AffiliateMemberV1Id == m.AffiliateMemberV1Id) &&
                               (GenderId == 0 || m.GenderId == GenderId))
                    .ToList();

                // Each affiliate member is reshaped as a league member. A null id becomes 0, a
                // null IsActive becomes true, and GenderId takes the requested filter value rather
                // than the member's own.
                var affiliateMembers = (await _sqliteAffiliateMemberService.GetSqliteAffiliateMembersFromSqliteAsync(AffiliateId, GenderId, seasonId).ConfigureAwait(false))
                    .Where(m => !membersAlreadyOnFixture.Any(f => f.AffiliateMemberV1Id == (m.AffiliateMemberV1Id ?? 0)) &&
                                !leagueMembers.Any(l => l.AffiliateMemberV1Id == (m.AffiliateMemberV1Id ?? 0)))
                    .Select(m => new SqliteAffiliateLeagueMember
                    {
                        AffiliateLeagueV1Id                = LeagueId,
                        AssociationFederationAffiliateId   = AffiliateId,
                        AffiliateMemberV1Id                = m.AffiliateMemberV1Id ?? 0,
                        MemberId                           = m.MemberId,
                        Name                               = m.Name,
                        Surname                            = m.Surname,
                        Email                              = m.Email,
                        MemberCode                         = m.MemberCode,
                        IsActive                           = m.IsActive ?? true,
                        GenderId                           = GenderId,
                        CalendarSeasonId                   = m.CalendarSeasonId
                    });

                var combined = leagueMembers.Concat(affiliateMembers)
                    .OrderBy(m => m.Name)
                    .ThenBy(m => m.Surname);

                // Assigning Members triggers OnMembersChanged, which fills FilteredMembers.
                Members = new ObservableCollection<SqliteAffiliateLeagueMember>(combined);
            }
            else
            {
                // Outside tech-table mode, only affiliate members for the season are offered,
                // reshaped in the same way as above.
                var allEligible = await _sqliteAffiliateMemberService.GetSqliteAffiliateMembersFromSqliteAsync(
                    AffiliateId, GenderId, seasonId).ConfigureAwait(false);

                var filtered = allEligible
                    .Where(m => !membersAlreadyOnFixture.Any(f => f.AffiliateMemberV1Id == (m.AffiliateMemberV1Id ?? 0)))
                    .OrderBy(m => m.Name)
                    .ThenBy(m => m.Surname)
                    .Select(m => new SqliteAffiliateLeagueMember
                    {
                        AffiliateLeagueV1Id                = LeagueId,
                        AssociationFederationAffiliateId   = AffiliateId,
                        AffiliateMemberV1Id                = m.AffiliateMemberV1Id ?? 0,
                        MemberId                           = m.MemberId,
                        Name                               = m.Name,
                        Surname                            = m.Surname,
                        Email                              = m.Email,
                        MemberCode                         = m.MemberCode,
                        IsActive                           = m.IsActive ?? true,
                        GenderId                           = GenderId,
                        CalendarSeasonId                   = m.CalendarSeasonId
                    });

                Members = new ObservableCollection<SqliteAffiliateLeagueMember>(filtered);
            }
        }
        finally
        {
            IsBusy = false;
            OnPropertyChanged(nameof(IsNotBusy));
        }
    }

    [RelayCommand]
    private async Task AssignSelectedMembersToFixtureAsync()
    {
        // An empty selection returns at once, without touching the busy flag.
        if (SelectedMembers.Count == 0) return;
        IsBusy = true;
        OnPropertyChanged(nameof(IsNotBusy));
        try
        {
            // The fixture side is read again at assign time, so rows added since the list loaded
            // are still caught as duplicates.
            var existingOnFixture = await _fixtureMemberService.GetByFixtureAsync(FixtureId, IsHomeTeam).ConfigureAwait(false);
            var existingIds = existingOnFixture.Select(f => f.AffiliateMemberV1Id).ToHashSet();

            var skippedDuplicates = new List<string>();
            bool insertedAny = false;
            // The loop walks a copy of the selection. Adding each inserted id to existingIds means
            // an id selected twice is inserted only once.
            foreach (var member in SelectedMembers.ToList())
            {
                if (existingIds.Contains(member.AffiliateMemberV1Id))
                {
                    // Falls back to the name and surname joined and trimmed when MemberFullname is
                    // null.
                    skippedDuplicates.Add(member.MemberFullname ?? $"{member.Name} {member.Surname}".Trim());
                    // In-place removal does not run OnMembersChanged; ApplyFilterAndSort after the
                    // loop covers both removal paths.
                    Members.Remove(member);
                    continue;
                }

                // Each insert is awaited on its own. If a later insert throws, the rows added
                // before it stay in place.
                await _fixtureMemberService.AddAsync(new SqliteFixtureMember
                {
                    FederationFixtureId = FixtureId, IsHomeTeam = IsHomeTeam, AffiliateLeagueV1Id = LeagueId,
                    AffiliateMemberV1Id = member.AffiliateMemberV1Id, MemberId = member.MemberId, Name = member.Name, Surname = member.Surname,
                    MemberFullname = member.MemberFullname, MemberCode = member.MemberCode,
                    CalendarSeasonId = member.CalendarSeasonId, IsActive = true,
                    IsCaptain = member.IsCaptain, IsViceCaptain = member.IsViceCaptain, PlayerNumber = member.PlayerNumber
                });
                existingIds.Add(member.AffiliateMemberV1Id);
                insertedAny = true;
                Members.Remove(member);
            }
            
            // A new list is assigned so the setter refreshes the selection labels.
            SelectedMembers = new List<SqliteAffiliateLeagueMember>();
            ApplyFilterAndSort();

            // The duplicate notice is shown after all inserts, as one alert with one bulleted name
            // per line.
            if (skippedDuplicates.Count > 0)
            {
                var names = string.Join("\n", skippedDuplicates.Select(n => $"• {n}"));
                await _alertService.ShowAsync("Duplicate Members Skipped",
                    $"The following member(s) are already on this fixture and were not added:\n\n{names}", "OK");
            }

            // When every selected member was a duplicate, no entity update is recorded and no sync
            // is started.
            if (!insertedAny) return;

            await _entityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated = "SqliteFixtureMember",
                EntityUpdateDateTime = DateTime.UtcNow
            });

            // The sync task is not awaited, so the busy flag clears without waiting for the
            // upload.
            _ = TrySyncFixtureMembersAsync(FixtureId, IsHomeTeam);
        }
        catch (Exception ex)
        {
            // Any exception from the reads, inserts, alert or entity update ends up here and is
            // shown as an alert.
            await _alertService.ShowAsync("Error", $"Failed to add member(s): {ex.Message}", "OK");
        }
        finally
        {
            IsBusy = false;
            OnPropertyChanged(nameof(IsNotBusy));
        }
    }
    
    /// <summary>
    /// Navigates back one level without adding anyone.
    /// </summary>
    [RelayCommand]
    private static async Task CancelAsync()
        => await Shell.Current.GoToAsync("..");

    /// <summary>
    /// Does nothing when offline or when offline mode is forced. Otherwise it sends every member on
    /// that fixture side, not only the new ones. Exceptions are caught and ignored, so a failed
    /// upload is not reported.
    /// </summary>
    private async Task TrySyncFixtureMembersAsync(int fixtureId, bool isHomeTeam)
    {
        if (!_connectivityService.IsOnline || _connectivityService.IsOfflineForced) return;
        try
        {
            var allFixtureMembers = await _fixtureMemberService.GetByFixtureAsync(fixtureId, isHomeTeam);
            var serverFixtureMembers = allFixtureMembers.ToList();
            await _dataSyncUpService.SyncUpFixtureMembersAsync(serverFixtureMembers);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Search is a case-insensitive substring match on Name, Surname or MemberCode, using the
    /// trimmed text. A field that is null never matches. For example, "  SMI " becomes "smi" and
    /// matches the surname "Smith".
    /// </summary>
    private void ApplyFilterAndSort()
    {
        var filtered = Members.AsEnumerable();
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            var lower = SearchText.Trim().ToLowerInvariant();
            filtered = filtered.Where(m =>
                (m.Name?.ToLowerInvariant().Contains(lower)       ?? false) ||
                (m.Surname?.ToLowerInvariant().Contains(lower)    ?? false) ||
                (m.MemberCode?.ToLowerInvariant().Contains(lower) ?? false));
        }
        filtered = SelectedSortIndex switch
        {
            1 => filtered.OrderByDescending(m => m.Name).ThenByDescending(m => m.Surname),
            2 => filtered.OrderBy(m => m.MemberCode),
            3 => filtered.OrderByDescending(m => m.MemberCode),
            _ => filtered.OrderBy(m => m.Name).ThenBy(m => m.Surname)
        };
        // A new collection is assigned so the FilteredMembers setter raises both the list and the
        // count label.
        FilteredMembers = new ObservableCollection<SqliteAffiliateLeagueMember>(filtered);
    }

    /// <summary>
    /// This is the partial hook for the Members observable property. It runs only when Members is
    /// replaced with a new collection.
    /// </summary>
    partial void OnMembersChanged(ObservableCollection<SqliteAffiliateLeagueMember> value)
        => ApplyFilterAndSort();
}
