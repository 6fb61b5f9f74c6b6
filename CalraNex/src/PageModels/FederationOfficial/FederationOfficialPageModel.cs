/*
 * Backs a page that lists federation officials from local SQLite storage. Each official carries
 * umpire and tech-table flags, and the page lets the user search, filter, sort, add, edit and
 * remove them. LoadOfficialsAsync joins the stored officials with two member tables into display
 * items and keeps them in _allOfficials. ApplyFilterAndSort derives FilteredOfficials from that
 * list, and every change to the search, filter or sort properties runs it again. Additions arrive
 * as a message after the member-select page, and edits come back from a popup. Each change writes
 * the official and its member-role rows locally, records a pending entity update, and pushes to
 * the server when the connectivity service reports it can.
 */
using CalraNex.Models;
using CalraNex.Services;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace CalraNex.PageModels.FederationOfficial
{
    /// <summary>
    /// View model bound by the page. It is registered with the weak-reference messenger in its
    /// constructor, so Receive runs whenever a FederationOfficialMemberSelectedMessage is sent
    /// while it is alive.
    /// </summary>
    public class FederationOfficialPageModel : INotifyPropertyChanged, IRecipient<FederationOfficialMemberSelectedMessage>
    {
        // ── Services ──────────────────────────────────────────────────────────
        private readonly ISqliteFederationOfficialService _sqliteFederationOfficialService;
        private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
        private readonly ISqliteAllCurrentSeasonMemberService _sqliteAllCurrentSeasonMemberService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IAlertService _alertService;
        private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
        private readonly IDataSyncUpService _dataSyncUpService;
        private readonly IConnectivityService _connectivityService;
        private readonly ISqliteMemberRoleService _sqliteMemberRoleService;
        private readonly ISqlServerMemberRoleService _sqlServerMemberRoleService;

        // ── Fields ────────────────────────────────────────────────────────────
        private string _searchText = string.Empty;
        /// <summary>
        /// A starting value of -1 matches neither sort case in ApplyFilterAndSort, so the list
        /// keeps the name order it was loaded in until the user picks a sort.
        /// </summary>
        private int _selectedSortIndex = -1;
        private bool _filterByIsUmpire;
        private bool _filterByIsTechTable;
        private bool _isLoading;
        /// <summary>
        /// Unfiltered master list, replaced on every load and shrunk on removal. FilteredOfficials
        /// is always rebuilt from it and never edited directly.
        /// </summary>
        private ObservableCollection<FederationOfficialItem> _allOfficials = new();
        private ObservableCollection<FederationOfficialItem> _filteredOfficials = new();

        // ── Bindable Properties ───────────────────────────────────────────────
        public string SearchText
        {
            get => _searchText;
            // The setter acts only on a real change, so setting the same text again does not
            // rebuild the filtered list.
            set { if (_searchText != value) { _searchText = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
        }

        public int SelectedSortIndex
        {
            get => _selectedSortIndex;
            // A value of 0 sorts by full name ascending and 1 sorts descending. Any other value
            // leaves the current order as it is.
            set { if (_selectedSortIndex != value) { _selectedSortIndex = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
        }

        public bool FilterByIsUmpire
        {
            get => _filterByIsUmpire;
            // When this and FilterByIsTechTable are both on, the filters combine as AND, so only
            // officials holding both roles stay visible.
            set { if (_filterByIsUmpire != value) { _filterByIsUmpire = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
        }

        public bool FilterByIsTechTable
        {
            get => _filterByIsTechTable;
            set { if (_filterByIsTechTable != value) { _filterByIsTechTable = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
        }

        public ObservableCollection<FederationOfficialItem> FilteredOfficials
        {
            get => _filteredOfficials;
            // The filter step assigns a new collection each time rather than editing the old one.
            // Raising the change here is what makes the bound list switch to the new instance.
            set { _filteredOfficials = value; OnPropertyChanged(); }
        }

        public bool IsLoading
        {
            get => _isLoading;
            // Unlike the filter properties, this setter has no equality check and raises a change
            // on every set.
            set { _isLoading = value; OnPropertyChanged(); }
        }


        // ── Commands ──────────────────────────────────────────────────────────
        public ICommand LoadDataCommand { get; }
        public ICommand AddOfficialCommand { get; }
        public ICommand RemoveOfficialCommand { get; }
        public ICommand EditOfficialCommand { get; }
        public ICommand OfficialTappedCommand { get; }

        // ── Constructor ───────────────────────────────────────────────────────
        public FederationOfficialPageModel(
            ISqliteFederationOfficialService sqliteFederationOfficialService,
            ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
            ISqliteAllCurrentSeasonMemberService sqliteAllCurrentSeasonMemberService,
            ICurrentSessionService currentSessionService,
            IAlertService alertService,
            ISqliteEntityUpdateService sqliteEntityUpdateService,
            IDataSyncUpService dataSyncUpService,
            IConnectivityService connectivityService,
            ISqliteMemberRoleService sqliteMemberRoleService,
            ISqlServerMemberRoleService sqlServerMemberRoleService)
        {
            _sqliteFederationOfficialService = sqliteFederationOfficialService;
            _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
            _sqliteAllCurrentSeasonMemberService = sqliteAllCurrentSeasonMemberService;
            _currentSessionService = currentSessionService;
            _alertService = alertService;
            _sqliteEntityUpdateService = sqliteEntityUpdateService;
            _dataSyncUpService = dataSyncUpService;
            _connectivityService = connectivityService;
            _sqliteMemberRoleService = sqliteMemberRoleService;
            _sqlServerMemberRoleService = sqlServerMemberRoleService;

            // Each command wraps one private async method. The three item commands receive the
            // tapped FederationOfficialItem as their parameter, and that parameter can be null,
            // which the handlers check for.
            LoadDataCommand = new Command(async () => await LoadOfficialsAsync());
            AddOfficialCommand = new Command(async () => await OnAddOfficialAsync());
            RemoveOfficialCommand = new Command<FederationOfficialItem>(async item => await RemoveOfficialAsync(item));
            EditOfficialCommand = new Command<FederationOfficialItem>(async item => await EditOfficialAsync(item));
            OfficialTappedCommand = new Command<FederationOfficialItem>(async item => await OnOfficialTappedAsync(item));

            // Register for message from MemberSelect popup
            WeakReferenceMessenger.Default.Register<FederationOfficialMemberSelectedMessage>(this);
        }

        // ── Private Helper: Sync SqliteMemberRole & SqlServerMemberRole ───────
        private async Task SyncMemberRolesAsync(int memberId, IReadOnlyCollection<SqliteMemberRole> rolesToAdd)
        {
            // Replaces a member's umpire and tech-table roles with exactly rolesToAdd. A member id
            // of zero or below does nothing. Any exception is logged and swallowed, so callers
            // carry on whether or not the role update worked.
            if (memberId <= 0) return;
            try
            {
                // Delete all existing Umpire and TechTable roles first
                const string umpireRoleId = "637B527B-2E04-4798-8D48-7D78F38138A5";
                const string techTableRoleId = "9722F9A2-AF8D-4251-A651-803BA2BEA110";

                // Both role ids are deleted whatever rolesToAdd holds. A role that is left out of
                // the list therefore ends up removed, and an empty list leaves the member with
                // neither role locally.
                await _sqliteMemberRoleService.DeleteMemberRoleAsync(memberId, umpireRoleId).ConfigureAwait(false);
                await _sqliteMemberRoleService.DeleteMemberRoleAsync(memberId, techTableRoleId).ConfigureAwait(false);

                // Insert the new roles
                foreach (var role in rolesToAdd)
                    await _sqliteMemberRoleService.UpsertMemberRoleAsync(role).ConfigureAwait(false);

                // Track for sync
                await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                {
                    EntityUpdated = nameof(SqliteMemberRole),
                    EntityUpdateDateTime = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = false
                }).ConfigureAwait(false);

                // This check asks whether the server answers, not just whether the device has a
                // network. When it is false, the roles stay saved locally with their entity update
                // still marked unsynced.
                if (await _connectivityService.IsServerOnlineAsync().ConfigureAwait(false))
                {
                    try
                    {
                        // The pending query takes no member id, so the batch sent up is not
                        // limited to this member. The entity update is marked synced only when the
                        // sync-up call returns true.
                        var pending = (await _sqliteMemberRoleService.GetMemberRolesSyncRequiredAsync().ConfigureAwait(false)).ToList();
                        if (await _dataSyncUpService.SyncUpMemberRolesAsync(pending).ConfigureAwait(false))
                            await _sqliteEntityUpdateService.MarkAsSyncedByEntityTypeAsync(nameof(SqliteMemberRole)).ConfigureAwait(false);
                        System.Console.WriteLine($"[SyncMemberRoles] Roles synced to remote for MemberId={memberId}");
                    }
                    catch (Exception ex) { System.Console.WriteLine($"[SyncMemberRoles] Failed to sync roles to remote for MemberId={memberId}: {ex.Message}"); }
                }
                else
                    System.Console.WriteLine($"[SyncMemberRoles] Offline — roles saved locally for MemberId={memberId}, will sync when online.");
            }
            catch (Exception ex) { System.Console.WriteLine("[SyncMemberRoles] Exception: " + ex.Message); }
        }

        // ── Init ──────────────────────────────────────────────────────────────
        public async Task InitialiseAsync()
        {
            // The session has to load first because LoadOfficialsAsync reads
            // CurrentCalendarSeasonId from it to choose its query.
            await _currentSessionService.LoadAsync();
            await LoadOfficialsAsync();
        }

        // ── Load Officials ────────────────────────────────────────────────────
        private async Task LoadOfficialsAsync()
        {
            // Later awaits use ConfigureAwait(false) and may resume off the UI thread. For that
            // reason every change to bound state in this method is pushed back through MainThread.
            await MainThread.InvokeOnMainThreadAsync(() => IsLoading = true);
            try
            {
                var calendarSeasonId = _currentSessionService.CurrentCalendarSeasonId;
                IEnumerable<SqliteFederationOfficial> officials;
                // A positive season id limits the list to that season. Zero or a negative id loads
                // officials from every season.
                if (calendarSeasonId > 0)
                    officials = await _sqliteFederationOfficialService
                        .GetSqliteFederationOfficialsBySeasonAsync(calendarSeasonId).ConfigureAwait(false);
                else
                    officials = await _sqliteFederationOfficialService
                        .GetSqliteFederationOfficialsAsync().ConfigureAwait(false);

                // Current-season members are the first source of details. The provisioned list is
                // only searched for an official with no current-season match.
                var allMembersEnum = await _sqliteCurrentSeasonMemberService
                    .GetSqliteCurrentSeasonMembersAsync().ConfigureAwait(false);
                var allMembers = allMembersEnum.ToList();

                var allProvisionedEnum = await _sqliteAllCurrentSeasonMemberService
                    .GetAllMembersAsync().ConfigureAwait(false);
                var allProvisionedMembers = allProvisionedEnum.ToList();

                // The counter is captured by the projection and advanced once per official in
                // stored order. ApplyFilterAndSort renumbers every visible item afterwards, so
                // this value only lasts until then.
                var index = 0;
                var items = officials
                    .Select(o =>
                    {
                        // Each official does a linear search of both member lists, so the cost
                        // grows with officials times members.
                        var member = allMembers.FirstOrDefault(m =>
                            m.MemberId == o.MemberId);
                        var provisionedMember = member == null
                            ? allProvisionedMembers.FirstOrDefault(m => m.MemberId == o.MemberId)
                            : null;

                        // The name falls back through a fixed chain. It tries the member's full
                        // name, then the member's name and surname, then the official's stored
                        // full name, then the official's name and surname, then the same two steps
                        // for the provisioned member. Trim removes the extra space when one side
                        // is missing: a null name with surname Smith gives " Smith", which becomes
                        // "Smith". If nothing is found, MemberId 42 gives "Member 42", and a null
                        // MemberId falls back to FederationMemberV1Id.
                        var fullName = !string.IsNullOrWhiteSpace(member?.MemberFullname)
                            ? member.MemberFullname!
                            : (member is not null && (!string.IsNullOrWhiteSpace(member.Name) || !string.IsNullOrWhiteSpace(member.Surname))
                                ? (member.Name + " " + member.Surname).Trim()
                                : !string.IsNullOrWhiteSpace(o.MemberFullname)
                                    ? o.MemberFullname!
                                    : (!string.IsNullOrWhiteSpace(o.MemberName) || !string.IsNullOrWhiteSpace(o.MemberSurname)
                                        ? (o.MemberName + " " + o.MemberSurname).Trim()
                                        : !string.IsNullOrWhiteSpace(provisionedMember?.MemberFullname)
                                            ? provisionedMember.MemberFullname!
                                            : (provisionedMember is not null && (!string.IsNullOrWhiteSpace(provisionedMember.Name) || !string.IsNullOrWhiteSpace(provisionedMember.Surname))
                                                ? (provisionedMember.Name + " " + provisionedMember.Surname).Trim()
                                                : $"Member {o.MemberId ?? o.FederationMemberV1Id}")));

                        // Each field has its own order of sources. Email prefers the official's
                        // own value, while name, surname, id number and cellphone prefer member
                        // rows. MemberCode and AffiliateName come only from a current-season
                        // member, so they are empty for anyone else and cannot be matched by
                        // search. MemberId becomes 0 when no source has one.
                        return new FederationOfficialItem
                        {
                            Index = index++,
                            FederationOfficialId = o.FederationOfficialId,
                            FederationMemberV1Id = o.FederationMemberV1Id,
                            MemberId = o.MemberId ?? member?.MemberId ?? provisionedMember?.MemberId ?? 0,
                            Name = member?.Name ?? provisionedMember?.Name ?? o.MemberName ?? string.Empty,
                            Surname = member?.Surname ?? provisionedMember?.Surname ?? o.MemberSurname ?? string.Empty,
                            MemberEmail = o.MemberEmail ?? member?.Email ?? provisionedMember?.Email ?? string.Empty,
                            FullName = fullName,
                            MemberCode = member?.MemberCode ?? string.Empty,
                            AffiliateName = member?.AffiliateName ?? string.Empty,
                            IdNumber = member?.IdNumber ?? provisionedMember?.IdNumber ?? string.Empty,
                            Cellphone = member?.Cellphone ?? provisionedMember?.Cellphone ?? string.Empty,
                            IsUmpire = o.IsUmpire ?? false,
                            IsTechTable = o.IsTechTable ?? false,
                            OfficialTypeId = o.OfficialTypeId
                        };
                    })
                    .OrderBy(x => x.FullName, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // Replacing the master list, filtering and clearing the busy flag all happen
                // together on the UI thread, so bindings never see a new list with the old
                // filtered view.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _allOfficials = new ObservableCollection<FederationOfficialItem>(items);
                    ApplyFilterAndSort();
                    IsLoading = false;
                });
            }
            catch (Exception ex)
            {
                // On failure the previous lists stay on screen. Only the busy flag is cleared.
                System.Console.WriteLine("Error loading officials: " + ex.Message);
                await MainThread.InvokeOnMainThreadAsync(() => IsLoading = false);
            }
        }

        // ── Filter and Sort ───────────────────────────────────────────────────
        private void ApplyFilterAndSort()
        {
            // Runs on the caller's thread without awaiting anything. The property setters call it,
            // and so do the load and remove paths on the UI thread.
            IEnumerable<FederationOfficialItem> results = _allOfficials;

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Both sides are lowercased so the match ignores case. Only full name, member
                // code, affiliate and email are searched; id number and cellphone are not.
                var lower = SearchText.ToLower();
                results = results.Where(o =>
                    o.FullName.ToLower().Contains(lower) ||
                    o.MemberCode.ToLower().Contains(lower) ||
                    o.AffiliateName.ToLower().Contains(lower) ||
                    o.MemberEmail.ToLower().Contains(lower));
            }

            if (FilterByIsUmpire)
                results = results.Where(o => o.IsUmpire);

            if (FilterByIsTechTable)
                results = results.Where(o => o.IsTechTable);

            // For example, names "bob", "Alice" and "carl" with index 1 come out as carl, bob,
            // Alice. The comparison ignores case, and index -1 keeps the incoming order.
            results = SelectedSortIndex switch
            {
                0 => results.OrderBy(o => o.FullName, StringComparer.OrdinalIgnoreCase),
                1 => results.OrderByDescending(o => o.FullName, StringComparer.OrdinalIgnoreCase),
                _ => results
            };

            var filtered = results.ToList();
            // Index is written onto the shared item objects, so the same instances in
            // _allOfficials change too. Items hidden by the filter keep whatever index they had
            // last.
            for (int i = 0; i < filtered.Count; i++)
                filtered[i].Index = i;

            FilteredOfficials = new ObservableCollection<FederationOfficialItem>(filtered);
        }

        // ── Tapped — navigate to FederationAdminMemberDetailPage ─────────────
        private async Task OnOfficialTappedAsync(FederationOfficialItem item)
        {
            // A null parameter from the bound command is ignored.
            if (item == null) return;
            try
            {
                // The detail page finds and saves the member by the official's own MemberId.
                var memberItem = new MemberItem
                {
                    MemberId = item.MemberId,
                    FullName = item.FullName,
                    Email = item.MemberEmail,
                    Affiliate = item.AffiliateName,
                    MemberNumber = item.MemberCode,
                    IdNumber = item.IdNumber,
                    Cellphone = item.Cellphone
                };

                // The member item travels to the detail page as a Shell navigation parameter under
                // the key "Member". A navigation failure is logged only, and the user sees no
                // alert.
                await Shell.Current.GoToAsync(
                    "FederationAdminMemberDetailPage",
                    new Dictionary<string, object> { { "Member", memberItem } });
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Navigation error: " + ex.Message);
            }
        }

        // ── Add Official — navigate to MemberSelectPopup ─────────────────────
        private async Task OnAddOfficialAsync()
        {
            // The selected members come back through the messenger to Receive, not as a result of
            // this call.
            await Shell.Current.GoToAsync("federationofficialmemberselect");
        }

        // ── Remove Official ───────────────────────────────────────────────────
        private async Task RemoveOfficialAsync(FederationOfficialItem item)
        {
            if (item == null) return;
            // Nothing is deleted unless the user confirms.
            var confirmed = await _alertService.ConfirmAsync(
                "Remove Official",
                $"Remove {item.FullName} as a federation official?",
                "Remove", "Cancel");
            if (!confirmed) return;

            try
            {
                // The official row is deleted before any role clean-up. If this delete throws, the
                // outer catch shows an alert and the list on screen is left unchanged.
                await _sqliteFederationOfficialService
                    .DeleteSqliteFederationOfficialAsync(item.FederationOfficialId)
                    .ConfigureAwait(false);

                // Remove SqliteMemberRole and SqlServerMemberRole for this member
                if (item.MemberId > 0)
                {
                    try
                    {
                        const string umpireRoleId = "637B527B-2E04-4798-8D48-7D78F38138A5";
                        const string techTableRoleId = "9722F9A2-AF8D-4251-A651-803BA2BEA110";

                        // Only the roles the item was flagged with are deleted here, unlike the
                        // edit path, which deletes both roles.
                        if (item.IsUmpire)
                            await _sqliteMemberRoleService.DeleteMemberRoleAsync(item.MemberId, umpireRoleId).ConfigureAwait(false);
                        if (item.IsTechTable)
                            await _sqliteMemberRoleService.DeleteMemberRoleAsync(item.MemberId, techTableRoleId).ConfigureAwait(false);

                        // Track for sync
                        await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                        {
                            EntityUpdated = nameof(SqliteMemberRole),
                            EntityUpdateDateTime = DateTime.UtcNow,
                            IsSyncToSqlServerSuccess = false
                        }).ConfigureAwait(false);
                    }
                    catch (Exception ex) { System.Console.WriteLine($"[RemoveOfficial] Failed to remove SqliteMemberRole for MemberId={item.MemberId}: {ex.Message}"); }

                    // Remote roles are deleted directly instead of through the sync-up batch. Each
                    // stage has its own catch, so a role failure, local or remote, never stops the
                    // official's removal from being recorded.
                    if (_connectivityService.IsOnline)
                    {
                        try
                        {
                            if (item.IsUmpire)
                                await _sqlServerMemberRoleService.DeleteUmpireMemberRoleAsync(item.MemberId).ConfigureAwait(false);
                            if (item.IsTechTable)
                                await _sqlServerMemberRoleService.DeleteTechTableMemberRoleAsync(item.MemberId).ConfigureAwait(false);
                        }
                        catch (Exception ex) { System.Console.WriteLine($"[RemoveOfficial] Failed to remove remote member role for MemberId={item.MemberId}: {ex.Message}"); }
                    }
                }

                // A pending update is always recorded. It is marked synced only when the device is
                // online and the batch sync-up returns true; otherwise it waits for a later sync.
                await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                {
                    EntityUpdated = nameof(SqliteFederationOfficial),
                    EntityUpdateDateTime = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = false
                });
                if (_connectivityService.IsOnline)
                {
                    var pending = (await _sqliteFederationOfficialService
                        .GetOfficialsSyncRequiredAsync().ConfigureAwait(false)).ToList();
                    if (await _dataSyncUpService.SyncUpFederationOfficialsAsync(pending).ConfigureAwait(false))
                        await _sqliteEntityUpdateService.MarkAsSyncedByEntityTypeAsync(
                            nameof(SqliteFederationOfficial)).ConfigureAwait(false);
                }

                // The item passed in is the same instance held in _allOfficials, because
                // FilteredOfficials is built from those objects, so removing it by reference
                // works. Refiltering then drops it from the view.
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    _allOfficials.Remove(item);
                    ApplyFilterAndSort();
                });
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error removing official: " + ex.Message);
                // The user sees a generic message, and the exception text goes only to the
                // console.
                await _alertService.ShowAsync("Error", "Failed to remove official.", "OK");
            }
        }

        private async Task EditOfficialAsync(FederationOfficialItem item)
        {
            // The popup is handed the current item. Any result that is not a
            // FederationOfficialItem, including a dismissed popup, returns before anything is
            // saved.
            var popup = new Pages.FederationOfficial.FederationOfficialEditPopup(item);
            var result = await Application.Current.MainPage.ShowPopupAsync(popup);
            if (result is not FederationOfficialItem updatedOfficial) return;

            // The finally block clears this on every exit after this point, including the early
            // returns.
            IsLoading = true;
            try
            {
                // Turning off both roles is treated as a request to remove the official, and it
                // needs a second confirmation.
                if (!updatedOfficial.IsUmpire && !updatedOfficial.IsTechTable)
                {
                    var confirmed = await _alertService.ConfirmAsync("Remove Official",
                        $"Both roles are disabled. Remove {updatedOfficial.FullName} from officials?",
                        "Remove", "Cancel");
                    if (!confirmed) { IsLoading = false; return; }

                    // This branch deletes both role ids locally and remotely, whatever flags the
                    // official had before the edit.
                    await _sqliteFederationOfficialService.DeleteSqliteFederationOfficialAsync(
                        updatedOfficial.FederationOfficialId);

                    if (updatedOfficial.MemberId > 0)
                    {
                        try
                        {
                            const string udel_umpireRoleId = "637B527B-2E04-4798-8D48-7D78F38138A5";
                            const string udel_techTableRoleId = "9722F9A2-AF8D-4251-A651-803BA2BEA110";
                            await _sqliteMemberRoleService.DeleteMemberRoleAsync(updatedOfficial.MemberId, udel_umpireRoleId).ConfigureAwait(false);
                            await _sqliteMemberRoleService.DeleteMemberRoleAsync(updatedOfficial.MemberId, udel_techTableRoleId).ConfigureAwait(false);
                            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                            {
                                EntityUpdated = nameof(SqliteMemberRole),
                                EntityUpdateDateTime = DateTime.UtcNow,
                                IsSyncToSqlServerSuccess = false
                            }).ConfigureAwait(false);
                        }
                        catch (Exception ex) { System.Console.WriteLine($"[EditOfficial] Failed to remove SqliteMemberRole for MemberId={updatedOfficial.MemberId}: {ex.Message}"); }

                        if (_connectivityService.IsOnline)
                        {
                            try
                            {
                                await _sqlServerMemberRoleService.DeleteUmpireMemberRoleAsync(updatedOfficial.MemberId).ConfigureAwait(false);
                                await _sqlServerMemberRoleService.DeleteTechTableMemberRoleAsync(updatedOfficial.MemberId).ConfigureAwait(false);
                            }
                            catch (Exception ex) { System.Console.WriteLine($"[EditOfficial] Failed to remove remote member role for MemberId={updatedOfficial.MemberId}: {ex.Message}"); }
                        }
                    }

                    await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                    {
                        EntityUpdated = nameof(SqliteFederationOfficial),
                        EntityUpdateDateTime = DateTime.UtcNow,
                        IsSyncToSqlServerSuccess = false
                    });
                    if (_connectivityService.IsOnline)
                    {
                        var pending = (await _sqliteFederationOfficialService
                            .GetOfficialsSyncRequiredAsync().ConfigureAwait(false)).ToList();
                        if (await _dataSyncUpService.SyncUpFederationOfficialsAsync(pending).ConfigureAwait(false))
                            await _sqliteEntityUpdateService.MarkAsSyncedByEntityTypeAsync(
                                nameof(SqliteFederationOfficial)).ConfigureAwait(false);
                    }

                    await _alertService.ShowAsync("Success", $"{updatedOfficial.FullName} removed from officials.", "OK");
                    // The whole list is rebuilt from storage instead of removing the item in
                    // memory.
                    await LoadOfficialsAsync();
                    return;
                }

                // Update SqliteFederationOfficial
                var allExisting = (await _sqliteFederationOfficialService
                    .GetSqliteFederationOfficialsAsync().ConfigureAwait(false)).ToList();
                var dbOfficial = allExisting.FirstOrDefault(o => o.FederationOfficialId == updatedOfficial.FederationOfficialId);
                if (dbOfficial is not null)
                {
                    // The edited values are copied onto the stored row, and SyncRequired is set so
                    // the sync-up query includes the row.
                    dbOfficial.IsUmpire = updatedOfficial.IsUmpire;
                    dbOfficial.IsTechTable = updatedOfficial.IsTechTable;
                    dbOfficial.LastChangeDateTime = DateTime.UtcNow;
                    dbOfficial.SyncRequired = true;
                    dbOfficial.MemberName = updatedOfficial.Name;
                    dbOfficial.MemberSurname = updatedOfficial.Surname;
                    dbOfficial.MemberEmail = updatedOfficial.MemberEmail;
                    dbOfficial.MemberFullname = updatedOfficial.FullName;
                    // Ensure MemberId is set if it was missing
                    if ((dbOfficial.MemberId ?? 0) == 0 && updatedOfficial.MemberId > 0)
                        dbOfficial.MemberId = updatedOfficial.MemberId;

                    await _sqliteFederationOfficialService.UpdateSqliteFederationOfficialAsync(dbOfficial);

                    // Update SqliteCurrentSeasonMember with updated member details
                    if (updatedOfficial.MemberId > 0)
                    {
                        try
                        {
                            // The member row is pushed on its own through SyncUpMembersAsync. A
                            // failure here is logged and does not stop the role and official
                            // updates that follow.
                            var allMembersList = await _sqliteCurrentSeasonMemberService
                                .GetSqliteCurrentSeasonMembersAsync().ConfigureAwait(false);
                            var dbMember = allMembersList.FirstOrDefault(m => m.MemberId == updatedOfficial.MemberId);
                            if (dbMember is not null)
                            {
                                dbMember.Name = updatedOfficial.Name;
                                dbMember.Surname = updatedOfficial.Surname;
                                // Both the Name/Surname pair and the MemberName/MemberSurname pair
                                // are written, so the edit shows whichever pair a reader uses. The
                                // load step reads Name, Surname and MemberFullname.
                                dbMember.MemberName = updatedOfficial.Name;
                                dbMember.MemberSurname = updatedOfficial.Surname;
                                dbMember.MemberFullname = updatedOfficial.FullName;
                                dbMember.Email = updatedOfficial.MemberEmail;
                                dbMember.MemberEmail = updatedOfficial.MemberEmail;
                                dbMember.IdNumber = updatedOfficial.IdNumber;
                                dbMember.Cellphone = updatedOfficial.Cellphone;
                                dbMember.SyncRequired = true;
                                await _sqliteCurrentSeasonMemberService.UpdateMemberAsync(dbMember).ConfigureAwait(false);
                                await _dataSyncUpService.SyncUpMembersAsync(dbMember).ConfigureAwait(false);
                            }
                        }
                        catch (Exception ex) { System.Console.WriteLine($"[EditOfficial] Failed to update member details for MemberId={updatedOfficial.MemberId}: {ex.Message}"); }
                    }

                    // ── Sync SqliteMemberRole & SqlServerMemberRole ──────────────────
                    if (dbOfficial.MemberId.GetValueOrDefault() > 0)
                    {
                        // The role list reflects the new flags. SyncMemberRolesAsync deletes both
                        // roles before inserting these, so clearing one flag removes that role.
                        // For example, umpire on and tech table off leaves only the umpire row.
                        var rolesToAdd = new System.Collections.Generic.List<SqliteMemberRole>();

                        const string umpireRoleId = "637B527B-2E04-4798-8D48-7D78F38138A5";
                        const string techTableRoleId = "9722F9A2-AF8D-4251-A651-803BA2BEA110";

                        if (dbOfficial.IsUmpire == true)
                        {
                            rolesToAdd.Add(new SqliteMemberRole
                            {
                                MemberId = dbOfficial.MemberId!.Value,
                                RoleId = umpireRoleId,
                                RoleName = "Umpire",
                                MemberCode = string.Empty,
                                MemberName = dbOfficial.MemberName ?? string.Empty,
                                MemberSurname = dbOfficial.MemberSurname ?? string.Empty,
                                MemberEmail = dbOfficial.MemberEmail ?? string.Empty,
                                IsDelete = false
                            });
                        }
                        if (dbOfficial.IsTechTable == true)
                        {
                            rolesToAdd.Add(new SqliteMemberRole
                            {
                                MemberId = dbOfficial.MemberId!.Value,
                                RoleId = techTableRoleId,
                                RoleName = "TechTable",
                                MemberCode = string.Empty,
                                MemberName = dbOfficial.MemberName ?? string.Empty,
                                MemberSurname = dbOfficial.MemberSurname ?? string.Empty,
                                MemberEmail = dbOfficial.MemberEmail ?? string.Empty,
                                IsDelete = false
                            });
                        }

                        await SyncMemberRolesAsync(dbOfficial.MemberId.Value, rolesToAdd).ConfigureAwait(false);
                    }

                    // The item the popup was given receives the new values too. The reload below
                    // then replaces the whole list with fresh items built from storage.
                    item.IsUmpire = updatedOfficial.IsUmpire;
                    item.IsTechTable = updatedOfficial.IsTechTable;
                    item.Name = updatedOfficial.Name;
                    item.Surname = updatedOfficial.Surname;
                    item.MemberEmail = updatedOfficial.MemberEmail;
                    item.FullName = updatedOfficial.FullName;
                    item.IdNumber = updatedOfficial.IdNumber;
                    item.Cellphone = updatedOfficial.Cellphone;

                    // Recorded after the row update so the sync-up query below picks up the
                    // changed row.
                    await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                    {
                        EntityUpdated = nameof(SqliteFederationOfficial),
                        EntityUpdateDateTime = DateTime.UtcNow,
                        IsSyncToSqlServerSuccess = false
                    });
                    if (_connectivityService.IsOnline)
                    {
                        var pending = (await _sqliteFederationOfficialService
                            .GetOfficialsSyncRequiredAsync().ConfigureAwait(false)).ToList();
                        if (await _dataSyncUpService.SyncUpFederationOfficialsAsync(pending).ConfigureAwait(false))
                            await _sqliteEntityUpdateService.MarkAsSyncedByEntityTypeAsync(
                                nameof(SqliteFederationOfficial)).ConfigureAwait(false);
                    }
                    await _alertService.ShowAsync("Success", $"Official roles updated.", "OK");
                    await LoadOfficialsAsync();
                }
            }
            catch (Exception ex)
            {
                // Unlike the load and remove paths, the exception message is shown to the user
                // here.
                await _alertService.ShowAsync("Error", $"Failed to update official: {ex.Message}", "OK");
                System.Console.WriteLine("[EditOfficial] Error: " + ex.Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        // ── IRecipient<FederationOfficialMemberSelectedMessage> ───────────────
        public async void Receive(FederationOfficialMemberSelectedMessage message)
        {
            // This handler returns void and finishes asynchronously, so all of its failures must
            // be caught here to reach the user as an alert.
            try
            {
                // When the session has no positive season id, newly added officials are given the
                // fixed season id 3.
                var calendarSeasonId = _currentSessionService.CurrentCalendarSeasonId > 0
                    ? _currentSessionService.CurrentCalendarSeasonId
                    : 3;

                // Officials are loaded once before the loop. New officials are added to this list
                // so later members in the same message can match them, and so the next id counts
                // them.
                var existingEnum = await _sqliteFederationOfficialService
                    .GetSqliteFederationOfficialsAsync().ConfigureAwait(false);
                var allExisting = existingEnum.ToList();

                foreach (var member in message.SelectedMembers)
                {
                    // A null FederationMemberV1Id becomes 0. A V1 id of 0 or a blank email is not
                    // used to match a stored official.
                    var federationMemberV1Id = member.FederationMemberV1Id ?? 0;
                    var existing = allExisting.FirstOrDefault(o =>
                        (federationMemberV1Id > 0 && o.FederationMemberV1Id == federationMemberV1Id) ||
                        (!string.IsNullOrWhiteSpace(member.Email) &&
                         string.Equals(o.MemberEmail, member.Email, StringComparison.OrdinalIgnoreCase)));

                    // An existing official's flags are overwritten, not merged. If the official
                    // was an umpire and the message sets only tech table, the umpire flag is
                    // cleared.
                    if (existing is not null)
                    {
                        existing.IsUmpire = message.IsUmpire;
                        existing.IsTechTable = message.IsTechTable;
                        existing.LastChangeDateTime = DateTime.UtcNow;
                        existing.SyncRequired = true;
                        // A stored MemberId is kept if it has one. Only a missing or zero value is
                        // filled from the selected member.
                        if ((existing.MemberId ?? 0) == 0 && member.MemberId > 0)
                            existing.MemberId = member.MemberId;
                        await _sqliteFederationOfficialService
                            .UpdateSqliteFederationOfficialAsync(existing).ConfigureAwait(false);
                    }
                    else
                    {
                        // The new id is one above the highest local id. Ids 4 and 9 give 10, and
                        // an empty list gives 1.
                        int newId = allExisting.Any()
                            ? allExisting.Max(o => o.FederationOfficialId) + 1
                            : 1;
                        // AssociationFederationId and OfficialTypeId are set to 1 for every
                        // official created here.
                        var official = new SqliteFederationOfficial
                        {
                            FederationOfficialId = newId,
                            AssociationFederationId = 1,
                            FederationMemberV1Id = federationMemberV1Id,
                            MemberId = member.MemberId,
                            CalendarSeasonId = calendarSeasonId,
                            OfficialTypeId = 1,
                            LastChangeDateTime = DateTime.UtcNow,
                            MemberEmail = member.Email,
                            MemberName = member.MemberName,
                            MemberSurname = member.MemberSurname,
                            MemberFullname = member.MemberFullname,
                            IsUmpire = message.IsUmpire,
                            IsTechTable = message.IsTechTable,
                            SyncRequired = true
                        };
                        await _sqliteFederationOfficialService
                            .AddSqliteFederationOfficialAsync(official).ConfigureAwait(false);
                        allExisting.Add(official);
                    }

                    // ── Sync SqliteMemberRole & SqlServerMemberRole ──────────────────
                    if (member.MemberId > 0)
                    {
                        // Roles are rebuilt only for members with a positive MemberId. Each call
                        // to SyncMemberRolesAsync runs its own server sync attempt, once per
                        // member.
                        var rolesToAdd = new System.Collections.Generic.List<SqliteMemberRole>();

                        const string umpireRoleId = "637B527B-2E04-4798-8D48-7D78F38138A5";
                        const string techTableRoleId = "9722F9A2-AF8D-4251-A651-803BA2BEA110";

                        if (message.IsUmpire)
                        {
                            rolesToAdd.Add(new SqliteMemberRole
                            {
                                MemberId = member.MemberId,
                                RoleId = umpireRoleId,
                                RoleName = "Umpire",
                                MemberCode = member.MemberCode ?? string.Empty,
                                MemberName = member.MemberName ?? string.Empty,
                                MemberSurname = member.MemberSurname ?? string.Empty,
                                MemberEmail = member.Email ?? string.Empty,
                                IsDelete = false
                            });
                        }
                        if (message.IsTechTable)
                        {
                            rolesToAdd.Add(new SqliteMemberRole
                            {
                                MemberId = member.MemberId,
                                RoleId = techTableRoleId,
                                RoleName = "TechTable",
                                MemberCode = member.MemberCode ?? string.Empty,
                                MemberName = member.MemberName ?? string.Empty,
                                MemberSurname = member.MemberSurname ?? string.Empty,
                                MemberEmail = member.Email ?? string.Empty,
                                IsDelete = false
                            });
                        }

                        await SyncMemberRolesAsync(member.MemberId, rolesToAdd).ConfigureAwait(false);
                    }
                }

                // One pending update covers the whole batch of selected members. The sync-up sends
                // every official the service reports as needing sync.
                await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
                {
                    EntityUpdated = nameof(SqliteFederationOfficial),
                    EntityUpdateDateTime = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = false
                });
                if (await _connectivityService.IsServerOnlineAsync().ConfigureAwait(false))
                {
                    var pending = (await _sqliteFederationOfficialService
                        .GetOfficialsSyncRequiredAsync().ConfigureAwait(false)).ToList();
                    if (await _dataSyncUpService.SyncUpFederationOfficialsAsync(pending).ConfigureAwait(false))
                        await _sqliteEntityUpdateService.MarkAsSyncedByEntityTypeAsync(
                            nameof(SqliteFederationOfficial)).ConfigureAwait(false);
                }

                // LoadOfficialsAsync switches to the UI thread for its own updates, which matters
                // because the earlier ConfigureAwait(false) calls may have left the main thread.
                await LoadOfficialsAsync();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error adding official: " + ex.Message);
                await _alertService.ShowAsync("Error", "Failed to add official.", "OK");
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this without
        /// arguments.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
