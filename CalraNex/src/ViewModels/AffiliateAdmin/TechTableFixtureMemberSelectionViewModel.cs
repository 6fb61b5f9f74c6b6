/*
 * Lets a user pick league members and add them to one side of a fixture. Shell query parameters
 * set the fixture, side, league, affiliate and gender, and LoadMembersAsync then fills a master
 * dictionary keyed by AffiliateMemberV1Id with members not yet on that side. ApplyFilterAndSort
 * projects that dictionary into FilteredMembers using the current search text and sort, editing
 * the collection in place. The add command writes the selected members to SQLite marked as needing
 * sync, records an entity update, and starts a best-effort server upsert that clears the sync
 * flags only when it succeeds.
 */
using System.Collections.ObjectModel;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using CalraNex.Models;
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.ViewModels.AffiliateAdmin;

[QueryProperty(nameof(FixtureId),     "fixtureId")]
[QueryProperty(nameof(IsHomeTeam),    "isHomeTeam")]
[QueryProperty(nameof(LeagueId),      "leagueId")]
[QueryProperty(nameof(AffiliateId),   "affiliateId")]
[QueryProperty(nameof(AffiliateName), "affiliateName")]
[QueryProperty(nameof(GenderId),      "genderId")]
public partial class TechTableFixtureMemberSelectionViewModel : ObservableObject
{
    // ── Services ─────────────────────────────────────────────────────────────
    private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
    private readonly ISqliteAllCurrentSeasonMemberService _allCurrentSeasonMemberService;
    private readonly ISqliteFixtureMemberService _fixtureMemberService;
    private readonly ICurrentSessionService _currentSessionService;
    /// <summary>
    /// Server-side fixture member store, used only by the background sync after local inserts.
    /// </summary>
    private readonly ISqlServerFixtureMemberService _sqlServerFixtureMemberService;
    private readonly MapperService _mapperService;
    /// <summary>
    /// Records which entity type changed, so the sync state of a batch of inserts can be tracked.
    /// </summary>
    private readonly ISqliteEntityUpdateService _entityUpdateService;
    private readonly IConnectivityService _connectivityService;
    private readonly IAlertService _alertService;

    // ── Observable properties ────────────────────────────────────────────────
    [ObservableProperty] private int _fixtureId;
    /// <summary>
    /// Selects the fixture side; every fixture query and every inserted row passes it together with
    /// FixtureId.
    /// </summary>
    [ObservableProperty] private bool _isHomeTeam;
    /// <summary>
    /// When this is 0, LoadMembersAsync returns without loading. It is also stamped onto projected
    /// members and new fixture rows.
    /// </summary>
    [ObservableProperty] private int _leagueId;
    /// <summary>
    /// A value of 0 turns the affiliate filter off, and the filter is applied only when members
    /// come from the current-season list.
    /// </summary>
    [ObservableProperty] private int _affiliateId;

    private string _affiliateName = string.Empty;
    /// <summary>
    /// Written by hand so that a change also raises HasAffiliateName.
    /// </summary>
    public string AffiliateName
    {
        get => _affiliateName;
        set
        {
            if (SetProperty(ref _affiliateName, value))
            {
                OnPropertyChanged(nameof(HasAffiliateName));
            }
        }
    }

    private int _genderId;
    /// <summary>
    /// A value of 0 turns the gender filter off in both loading branches. Changing it does not
    /// reload the list on its own.
    /// </summary>
    public int GenderId
    {
        get => _genderId;
        set => SetProperty(ref _genderId, value);
    }

    /// <summary>
    /// The generated setter does not notify IsNotBusy, so every place that changes IsBusy raises it
    /// explicitly.
    /// </summary>
    [ObservableProperty] private bool _isBusy;

    // ── Member lists ─────────────────────────────────────────────────────────
    /// <summary>All members available for selection (filtered by exclusion), master list.</summary>
    private readonly Dictionary<int, SelectableMember> _allSelectableMembers = [];

    /// <summary>Visible list — bound by the UI, recalculated on Search/Sort changes.</summary>
    public ObservableCollection<SelectableMember> FilteredMembers { get; } = [];

    private string _searchText = string.Empty;
    /// <summary>
    /// Each change re-runs ApplyFilterAndSort against the master dictionary, with no reload from
    /// storage.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                ApplyFilterAndSort();
            }
        }
    }

    // ── Sort ─────────────────────────────────────────────────────────────────
    public string[] SortOptions { get; } = ["Name (A-Z)", "Surname (A-Z)", "Surname (Z-A)", "Code (A-Z)", "Code (Z-A)"];
    private int _selectedSortIndex;
    /// <summary>
    /// Indexes into SortOptions. 1 sorts by surname ascending, 2 by surname descending, 3 by code
    /// ascending and 4 by code descending. 0 and any out-of-range value fall to the default arm,
    /// which sorts by name and then surname.
    /// </summary>
    public int SelectedSortIndex
    {
        get => _selectedSortIndex;
        set
        {
            if (SetProperty(ref _selectedSortIndex, value))
            {
                ApplyFilterAndSort();
            }
        }
    }

    // ── Computed labels ──────────────────────────────────────────────────────
    public bool HasSelection => _allSelectableMembers.Values.Any(m => m.IsSelected);
    /// <summary>
    /// HasSelection and the selection labels scan the master dictionary, so selected members hidden
    /// by the search still count. MemberCountLabel counts only the visible list.
    /// </summary>
    public bool HasAffiliateName => !string.IsNullOrWhiteSpace(AffiliateName);
    public bool IsNotBusy => !IsBusy;
    public string MemberCountLabel => $"{FilteredMembers.Count} eligible member(s)";
    public string SelectionCountLabel
    {
        get
        {
            // Each selection label rescans the dictionary on read, and NotifySelectionProperties
            // raises all three together.
            int count = _allSelectableMembers.Values.Count(m => m.IsSelected);
            return count > 0 ? $"{count} member(s) selected" : string.Empty;
        }
    }
    public string AddSelectedLabel
    {
        get
        {
            int count = _allSelectableMembers.Values.Count(m => m.IsSelected);
            // For example, three selected members give "Add Selected (3)" and none gives "Add
            // Selected".
            return count > 0 ? $"Add Selected ({count})" : "Add Selected";
        }
    }

    // ── Constructor ──────────────────────────────────────────────────────────
    public TechTableFixtureMemberSelectionViewModel(
        ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
        ISqliteAllCurrentSeasonMemberService allCurrentSeasonMemberService,
        ISqliteFixtureMemberService fixtureMemberService,
        ICurrentSessionService currentSessionService,
        ISqlServerFixtureMemberService sqlServerFixtureMemberService,
        MapperService mapperService,
        ISqliteEntityUpdateService entityUpdateService,
        IConnectivityService connectivityService,
        IAlertService alertService)
    {
        _sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
        _allCurrentSeasonMemberService = allCurrentSeasonMemberService;
        _fixtureMemberService = fixtureMemberService;
        _currentSessionService = currentSessionService;
        _sqlServerFixtureMemberService = sqlServerFixtureMemberService;
        _mapperService = mapperService;
        _entityUpdateService = entityUpdateService;
        _connectivityService = connectivityService;
        _alertService = alertService;
    }

    // ── Data loading ─────────────────────────────────────────────────────────
    public async Task LoadMembersAsync()
    {
        // Guards against a second load while one is running, including while the add command holds
        // IsBusy.
        if (IsBusy)
        {
            return;
        }

        // With no league the method returns, and the master and visible lists keep whatever they
        // held before.
        if (LeagueId == 0)
        {
            return;
        }

        IsBusy = true;
        OnPropertyChanged(nameof(IsNotBusy));

        try
        {
            // Ensure current session is loaded
            if (_currentSessionService.CurrentCalendarSeasonId == 0)
            {
                // Loads the session only when no calendar season id is set yet.
                await _currentSessionService.LoadAsync();
            }

            // Get members already on this fixture side (to exclude from the list)
            IEnumerable<SqliteFixtureMember> membersAlreadyOnFixture =
                await _fixtureMemberService.GetByFixtureAsync(FixtureId, IsHomeTeam);

            // Whether this list has any rows decides the source below: current-season members if
            // it does, otherwise stored league members for LeagueId.
            List<SqliteAllCurrentSeasonMember> allCurrentSeasonMembers = (await _allCurrentSeasonMemberService.GetAllMembersAsync()).ToList();

            IEnumerable<SqliteAffiliateLeagueMember> filteredMembers;

            // Get current season members and exclude those already on this fixture side.
            if (allCurrentSeasonMembers.Count > 0)
            {
                // The query is lazy and runs in the foreach below. A nullable member id becomes 0
                // before it is compared with fixture rows, and Any rescans the fixture list for
                // each candidate. The affiliate check runs before the gender check. For example,
                // with AffiliateId 5 and GenderId 1, a member of affiliate 5 with gender 2 is
                // dropped. Survivors are projected into the league member shape, with LeagueId
                // stamped on, null ids and gender set to 0, and a null IsActive set to true.
                filteredMembers = allCurrentSeasonMembers
                .Where(m =>
                                    {   
                                        // check whether this member is already on the fixture...
                                        bool alreadyOnFixture = membersAlreadyOnFixture.Any(f => f.AffiliateMemberV1Id == m.AffiliateMemberV1Id.GetValueOrDefault());

                                        if (!alreadyOnFixture)
                                        {
                                            // check for affiliate if applicable
                                            if (AffiliateId != 0 && m.AssociationFederationAffiliateId != AffiliateId)
                                            {
                                                return false;
                                            }

                                            // check for gender if applicable
                                            if (GenderId != 0)
                                            {                                                        
                                                return m.GenderId == GenderId;
                                            }
                                            return true;
                                        }
                                        return false;
                                    })
                .OrderBy(m => m.Name)
                .ThenBy(m => m.Surname)
                .ThenBy(m => m.FullName)
                .Select(m => new SqliteAffiliateLeagueMember
                {
                    AffiliateLeagueV1Id = LeagueId,
                    AssociationFederationAffiliateId = m.AssociationFederationAffiliateId ?? 0,
                    AffiliateMemberV1Id = m.AffiliateMemberV1Id ?? 0,
                    MemberId = m.MemberId,
                    Name = m.Name,
                    Surname = m.Surname,
                    MemberFullname = m.FullName,
                    Email = m.Email,
                    MemberCode = m.MemberCode,
                    IsActive = m.IsActive ?? true,
                    GenderId = m.GenderId ?? 0,
                    CalendarSeasonId = m.CalendarSeasonId
                });
            }    
            else
            {
                // Get members from sqlAffiliateLeagueMember storage and exclude those already on this fixture side.
                filteredMembers = (await _sqliteAffiliateLeagueMemberService
                .GetSqliteAffiliateLeagueMembersFromSqliteAsync(LeagueId))
                .Where(m =>
                {   
                    // check whether this member is already on the fixture...
                    bool alreadyOnFixture = membersAlreadyOnFixture.Any(f => f.AffiliateMemberV1Id == m.AffiliateMemberV1Id);

                    // In the fallback branch only the exclusion and gender checks apply, and
                    // affiliate is not filtered here.
                    if (!alreadyOnFixture)
                    {  
                        // check for gender if applicable
                        if (GenderId != 0)
                        {                                                        
                            return m.GenderId == GenderId;
                        }
                        return true;
                    }
                    return false;
                                    })
                .OrderBy(m => m.Name)
                .ThenBy(m => m.Surname);
            }

            // The master list is rebuilt from scratch. Because the indexer assigns by key, members
            // with the same id collapse into one, and the last one wins. This includes every
            // current-season member whose id was null, since all of them map to key 0.
            _allSelectableMembers.Clear();
            foreach (SqliteAffiliateLeagueMember member in filteredMembers)
            {
                _allSelectableMembers[member.AffiliateMemberV1Id] = new SelectableMember(member);
            }

            // Refreshes the visible list so the new master list shows through the current search
            // and sort.
            ApplyFilterAndSort();
        }
        finally
        {
            // IsBusy is reset even when a load throws. There is no catch here, so the exception
            // still reaches the caller.
            IsBusy = false;
            OnPropertyChanged(nameof(IsNotBusy));
        }
    }

    [RelayCommand]
    private async Task AssignSelectedMembersToFixtureAsync()
    {
        // Snapshot of every selected member in the master dictionary, including any the search
        // currently hides.
        List<SelectableMember> selected = [.. _allSelectableMembers.Values.Where(m => m.IsSelected)];
        if (selected.Count == 0)
        {
            return;
        }

        IsBusy = true;
        OnPropertyChanged(nameof(IsNotBusy));

        List<SqliteFixtureMember> insertedMembers = [];
        List<string> skippedDuplicates = [];
        try
        {
            // Re-fetch current fixture members at moment of save (prevents duplicates if list was stale)
            IEnumerable<SqliteFixtureMember> existingOnFixtureNow =
                await _fixtureMemberService.GetByFixtureAsync(FixtureId, IsHomeTeam);

            // Built from a fresh read at save time, so rows added elsewhere since the load are
            // caught by the check below.
            HashSet<int> existingOnFixture = existingOnFixtureNow
                .Select(f => f.AffiliateMemberV1Id)
                .ToHashSet();

            foreach (SelectableMember selectedMember in selected)
            {
                SqliteAffiliateLeagueMember member = selectedMember.Member;

                // Guard: skip any member already on the fixture (defensive duplicate protection)
                if (existingOnFixture.Contains(member.AffiliateMemberV1Id))
                {
                    // Uses the stored full name when present, otherwise name plus surname. For
                    // example, Name "Ana" with a null Surname gives "Ana " and trims to "Ana". The
                    // member is dropped from the master list, so it disappears from the page.
                    skippedDuplicates.Add(member.MemberFullname ?? $"{member.Name} {member.Surname}".Trim());
                    _allSelectableMembers.Remove(member.AffiliateMemberV1Id);
                    continue;
                }

                // The new row starts active, not goalkeeper, and with SyncRequired set, which
                // stays set until a server upsert confirms it. Captain, vice-captain and player
                // number are copied from the league member.
                var fixtureMember = new SqliteFixtureMember
                {
                    FederationFixtureId = FixtureId,
                    IsHomeTeam = IsHomeTeam,
                    AffiliateLeagueV1Id = LeagueId,
                    AffiliateMemberV1Id = member.AffiliateMemberV1Id,
                    Name = member.Name,
                    Surname = member.Surname,
                    MemberId = member.MemberId,
                    MemberFullname = member.MemberFullname,
                    MemberCode = member.MemberCode,
                    CalendarSeasonId = member.CalendarSeasonId,
                    IsActive = true,
                    IsCaptain = member.IsCaptain,
                    IsViceCaptain = member.IsViceCaptain,
                    IsGoalKeeper = false,
                    PlayerNumber = member.PlayerNumber,
                    SyncRequired = true,
                };

                // Rows are written one at a time. If a later AddAsync throws, rows already written
                // remain in SQLite and control jumps to the catch.
                await _fixtureMemberService.AddAsync(fixtureMember);
                insertedMembers.Add(fixtureMember);

                // Remove from source list so it cannot be added again in this save
                _allSelectableMembers.Remove(member.AffiliateMemberV1Id);
            }

            // Both refreshes run before any alert, so added and skipped members have already left
            // the visible list.
            ApplyFilterAndSort();
            NotifySelectionProperties();

            // Inform the user about any members that were skipped as duplicates
            if (skippedDuplicates.Count > 0)
            {
                // Puts one bulleted line per skipped member.
                string skippedNames = string.Join("\n", skippedDuplicates.Select(n => $"• {n}"));
                await _alertService.ShowAsync(
                    "Duplicate Members Skipped",
                    $"The following member(s) are already on this fixture and were not added:\n\n{skippedNames}",
                    "OK");
            }

            // When every selected member was a duplicate, no entity update is recorded and no sync
            // starts.
            if (insertedMembers.Count == 0)
            {
                return; // nothing new was added; skip sync
            }

            // LOCAL-FIRST: record entity update as needing sync, then attempt immediate sync
            var entityUpdate = new SqliteEntityUpdate
            {
                EntityUpdated = nameof(SqliteFixtureMember),
                EntityUpdateDateTime = DateTime.UtcNow,
            };
            // The entity update is saved before the sync attempt, so the pending change is
            // recorded even if that attempt never reaches the server.
            await _entityUpdateService.AddAsync(entityUpdate);

            // Fire-and-forget immediate sync (best-effort; startup sync is the reliable fallback)
            _ = SyncFixtureMembersToServerAsync(insertedMembers, entityUpdate);
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync(
                "Error", $"Failed to add member(s): {ex.Message}", "OK");
        }
        finally
        {
            IsBusy = false;
            OnPropertyChanged(nameof(IsNotBusy));
        }
    }

    private async Task SyncFixtureMembersToServerAsync(
        List<SqliteFixtureMember> insertedMembers, SqliteEntityUpdate entityUpdate)
    {
        try
        {
            // When offline, or when offline mode is forced, this returns at once, and the inserted
            // rows keep SyncRequired set while the entity update stays unmarked.
            if (!_connectivityService.IsOnline || _connectivityService.IsOfflineForced)
            {
                return;
            }

            // Each local row is mapped to a server view model, and the whole batch goes in one
            // upsert call.
            List<WelvaDor.Data.Models.SqlServer.SqlServerFixtureMemberView> serverModels =
                insertedMembers.Select(m => _mapperService.MapSqliteToSqlServerFixtureMember(m)).ToList();

            bool success = await _sqlServerFixtureMemberService
                .UpsertSqlServerFixtureMembersAsync(serverModels);

            // Only a true result clears the flags. A false result leaves every row and the entity
            // update pending.
            if (success)
            {
                foreach (SqliteFixtureMember member in insertedMembers)
                {
                    member.SyncRequired = false;
                    await _fixtureMemberService.UpdateAsync(member);
                }

                // Marked only after every member row has been updated locally.
                entityUpdate.IsSyncToSqlServerSuccess = true;
                await _entityUpdateService.UpdateAsync(entityUpdate);
            }
        }
        catch (Exception)
        {
            // Silently fail — startup sync on next reconnect will retry
        }
    }

    [RelayCommand]
    private static async Task CancelAsync()
    {
        // Goes back one level in Shell navigation, as ReturnAsync does.
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private static async Task ReturnAsync()
    {
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private void ToggleSelection(SelectableMember item)
    {
        // A null command parameter is ignored.
        if (item is null)
        {
            return;
        }

        // The same SelectableMember instance sits in both the master dictionary and
        // FilteredMembers, so flipping it here needs no refilter. Only the selection labels need
        // raising.
        item.IsSelected = !item.IsSelected;
        NotifySelectionProperties();
    }

    // ── Private helpers ──────────────────────────────────────────────────────
    private void NotifySelectionProperties()
    {
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectionCountLabel));
        OnPropertyChanged(nameof(AddSelectedLabel));
    }

    private void ApplyFilterAndSort()
    {
        IEnumerable<SelectableMember> source = _allSelectableMembers.Values.AsEnumerable();

        // Search
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // The search is a trimmed, case-insensitive substring match on name, surname or code,
            // and a null field never matches. For example, "  SMI " becomes "smi" and matches the
            // surname "Smith".
            string lower = SearchText.Trim().ToLowerInvariant();
            source = source.Where(m =>
                (m.Member.Name?.ToLowerInvariant().Contains(lower) ?? false) ||
                (m.Member.Surname?.ToLowerInvariant().Contains(lower) ?? false) ||
                (m.Member.MemberCode?.ToLowerInvariant().Contains(lower) ?? false));
        }

        // Sort
        source = (SelectedSortIndex switch
        {
            1 => source.OrderBy(m => m.Member.Surname).ThenBy(m => m.Member.Name),
            2 => source.OrderByDescending(m => m.Member.Surname).ThenByDescending(m => m.Member.Name),
            3 => source.OrderBy(m => m.Member.MemberCode),
            4 => source.OrderByDescending(m => m.Member.MemberCode),
            _ => source.OrderBy(m => m.Member.Name).ThenBy(m => m.Member.Surname),
        });

        // Update ObservableCollection in-place — avoids resetting CollectionView scroll position
        SelectableMember[] sorted = [.. source];

        // Remove items that no longer pass the filter
        for (int i = FilteredMembers.Count - 1; i >= 0; i--)
        {
            // The first pass walks backwards so removals do not shift indexes still to be checked.
            // Afterwards FilteredMembers holds only items that are also in sorted, so it is never
            // longer than sorted.
            if (!sorted.Contains(FilteredMembers[i]))
            {
                FilteredMembers.RemoveAt(i);
            }
        }

        // Insert/reorder items so FilteredMembers matches the sorted order
        for (int i = 0; i < sorted.Length; i++)
        {
            // The second pass overwrites each position in order and appends any extra items. For
            // example, visible [A,B,C] with sorted [C,A] becomes [A,C] after removal, then [C,C]
            // at i=0 and [C,A] at i=1.
            if (i < FilteredMembers.Count)
            {
                if (!ReferenceEquals(FilteredMembers[i], sorted[i]))
                {
                    // Replacing a single slot raises a per-item change instead of a reset, which
                    // keeps the CollectionView's scroll position.
                    FilteredMembers[i] = sorted[i];
                }
            }
            else
            {
                FilteredMembers.Add(sorted[i]);
            }
        }

        // Only the count label depends on the visible list. Selection labels are raised separately
        // by the callers that change selection.
        OnPropertyChanged(nameof(MemberCountLabel));
    }
}
