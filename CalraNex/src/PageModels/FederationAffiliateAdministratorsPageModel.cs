/*
 * Shows the federation's affiliates with their administrators, read from local SQLite, and lets
 * the user add or remove administrators. Each change is written locally first, and the remote sync
 * is tried straight after. LoadAsync builds one group per affiliate, sorted by name, into the
 * master list _allAffiliateGroups. ApplyFilter then derives the bound AffiliateGroups from that
 * list whenever the data or the search text changes. New administrators arrive as messenger
 * messages from the selection page that each group's AddAdminCommand opens, and removals go
 * through each row's DeleteCommand. Remote failures are only logged, and the local rows are left
 * for a later sync.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Email.Interface;
using CalraNex.Models;
using CalraNex.Services;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Interfaces;

#nullable disable

namespace CalraNex.PageModels;

// ─── Page Model ───────────────────────────────────────────────────────────────

/// <summary>
/// Manages administrators for the Federation's affiliates.
///
/// LOAD   — queries SQLite for all affiliates and their current admins and builds
///          a grouped collection.
///
/// ADD    — when an AffiliateAdminMemberSelectedMessage (members) or a
///          FederationOfficialSelectedMessage (officials) arrives:
///            1. Maps each selection to a SqliteAffiliateAdmin
///            2. Inserts into local SQLite
///            3. Adds a SqliteEntityUpdate audit record
///            4. Syncs the admin up and, on success, syncs the admin role
///            5. Reloads the list (members) or appends the new entry (officials)
///
/// SEARCH — filters the in-memory collection by affiliate name, admin name,
///          member code, or email without touching the database.
/// </summary>
public class FederationAffiliateAdministratorsPageModel : INotifyPropertyChanged
{
    // -----------------------------------------------------------------------
    // Services
    // -----------------------------------------------------------------------

    private readonly ISqliteAssociationFederationAffiliateService _sqliteAffiliateService;
    private readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;
    private readonly IEmailService _emailService;
    private readonly ISqliteEntityUpdateService _entityUpdateService;
    private readonly ISqlServerAffiliateAdminService _sqlServerAffiliateAdminService;
    private readonly IConnectivityService _connectivityService;
    private readonly ISqliteCalendarSeasonService _sqliteCalendarSeasonService;
    /// <summary>
    /// Role sync is only invoked after the admin record itself has synced up successfully, or after
    /// a remote delete succeeds.
    /// </summary>
    private readonly WelvaDor.Data.Services.SqlServer.Interface.ISqlServerAdminRoleSyncService _adminRoleSyncService;
    private readonly WelvaDor.Data.Services.Interfaces.IAlertService _alertService;
    /// <summary>
    /// Pushes new admins and admin deletions to the remote store; a false result or exception
    /// leaves the local row pending.
    /// </summary>
    private readonly IDataSyncUpService _dataSyncUpService;

    // -----------------------------------------------------------------------
    // Observable properties
    // -----------------------------------------------------------------------

    private ObservableCollection<AffiliateAdminGroupItem> _affiliateGroups = new();
    /// <summary>
    /// Master, unfiltered list; AffiliateGroups is always a fresh copy or filtered subset of it,
    /// and the official handler looks groups up here, so a group hidden by the current search still
    /// receives new admins.
    /// </summary>
    private ObservableCollection<AffiliateAdminGroupItem> _allAffiliateGroups = new();
    private bool _isBusy;
    private string _searchText = string.Empty;
    /// <summary>
    /// Initial and maximum count of 1, so only one LoadAsync at a time runs its query-and-build
    /// section; a reload triggered by a message waits for any load already in progress.
    /// </summary>
    private readonly SemaphoreSlim _loadLock = new SemaphoreSlim(1, 1);

    public event PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<AffiliateAdminGroupItem> AffiliateGroups
    {
        get => _affiliateGroups;
        // Private setter: the whole collection is swapped by ApplyFilter or a failed load, and
        // raising the change makes bindings pick up the new instance.
        private set { _affiliateGroups = value; OnPropertyChanged(); }
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set { _isBusy = value; OnPropertyChanged(); }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            // Skips work when a binding writes back the same text, so the list is not rebuilt
            // needlessly.
            if (_searchText != value)
            {
                _searchText = value;
                OnPropertyChanged();
                // Filtering runs synchronously on whichever thread sets the text, against the
                // master list as it is at that moment.
                ApplyFilter();
            }
        }
    }

    // -----------------------------------------------------------------------
    // Commands
    // -----------------------------------------------------------------------

    public ICommand LoadCommand { get; }

    // -----------------------------------------------------------------------
    // Constructor
    // -----------------------------------------------------------------------

    public FederationAffiliateAdministratorsPageModel(
        ISqliteAssociationFederationAffiliateService sqliteAffiliateService,
        ISqliteAffiliateAdminService sqliteAffiliateAdminService,
        IEmailService emailService,
        ISqliteEntityUpdateService entityUpdateService,
        ISqlServerAffiliateAdminService sqlServerAffiliateAdminService,
        IConnectivityService connectivityService,
        ISqliteCalendarSeasonService sqliteCalendarSeasonService,
        WelvaDor.Data.Services.SqlServer.Interface.ISqlServerAdminRoleSyncService adminRoleSyncService,
        WelvaDor.Data.Services.Interfaces.IAlertService alertService,
        IDataSyncUpService dataSyncUpService)
    {
        _sqliteAffiliateService = sqliteAffiliateService;
        _sqliteAffiliateAdminService = sqliteAffiliateAdminService;
        _emailService = emailService;
        _entityUpdateService = entityUpdateService;
        _sqlServerAffiliateAdminService = sqlServerAffiliateAdminService;
        _connectivityService = connectivityService;
        _sqliteCalendarSeasonService = sqliteCalendarSeasonService;
        _adminRoleSyncService = adminRoleSyncService;
        _alertService = alertService;
        _dataSyncUpService = dataSyncUpService;

        // The two message registrations below use WeakReferenceMessenger, which does not keep this
        // page model alive; the member handler's faults are logged through a continuation, while
        // the official handler's task is started and not observed.
        LoadCommand = new Command(async () => await LoadAsync());

        // Listen for member selection
        WeakReferenceMessenger.Default.Register<AffiliateAdminMemberSelectedMessage>(
            this,
            (_, m) => _ = HandleAdminMemberSelectedAsync(m).ContinueWith(
                t => { if (t.IsFaulted) Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] HandleAdminMemberSelectedAsync failed: {t.Exception?.GetBaseException().Message}"); },
                TaskScheduler.Default));

        // Listen for official selection
        WeakReferenceMessenger.Default.Register<Models.FederationOfficialSelectedMessage>(
            this,
            (_, m) => _ = HandleOfficialSelectedAsync(m));
    }

    // -----------------------------------------------------------------------
    // Private helpers
    // -----------------------------------------------------------------------

    private async Task LoadAsync()
    {
        // ConfigureAwait(false) lets the rest continue on a pool thread, which is why every
        // property or collection touch below is posted to the main thread.
        await _loadLock.WaitAsync().ConfigureAwait(false);
        try
        {
            try
            {
                // Posted, not awaited, so the busy flag may turn on slightly after the queries
                // start.
                MainThread.BeginInvokeOnMainThread(() => IsBusy = true);

                // Both queries are started before either is awaited so they run concurrently;
                // WhenAll rethrows if either fails, which lands in the catch below.
                var affiliatesTask = _sqliteAffiliateService.GetSqliteAssociationFederationAffiliatesAsync();
                var affiliateAdminsTask = _sqliteAffiliateAdminService.GetSqliteAdminAffiliatesByUserAsync();

                await Task.WhenAll(affiliatesTask, affiliateAdminsTask).ConfigureAwait(false);

                // Reading Result is non-blocking here because WhenAll has completed both tasks;
                // affiliates are ordered by name, and a null name sorts first but is shown as
                // "Unnamed Affiliate".
                var affiliates = affiliatesTask.Result.OrderBy(a => a.Name).ToList();

                // Admins are bucketed by affiliate id for lookup; admins whose affiliate id
                // matches no loaded affiliate never appear, because the loop below is driven by
                // affiliates only.
                var adminsByAffiliate = affiliateAdminsTask.Result
                    .GroupBy(a => a.AssociationFederationAffiliateId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                var groups = new List<AffiliateAdminGroupItem>();
                int index = 0;

                foreach (var affiliate in affiliates)
                {
                    // A missing key leaves admins null, and the fallback to an empty list means
                    // every affiliate still gets a group, showing "0 Administrators".
                    adminsByAffiliate.TryGetValue(affiliate.AssociationFederationAffiliateId, out var admins);
                    admins ??= new List<SqliteAffiliateAdmin>();

                    // These locals are what the AddAdminCommand lambda captures, so each group
                    // navigates with its own id and name.
                    int affiliateId = affiliate.AssociationFederationAffiliateId;
                    string affiliateName = affiliate.Name ?? "Unnamed Affiliate";

                    // Display name prefers MemberFullname; otherwise it joins name and surname and
                    // trims, e.g. name "Ann" with null surname gives "Ann " then "Ann".
                    var groupItem = new AffiliateAdminGroupItem
                    {
                        Index = index++,
                        AssociationFederationAffiliateId = affiliateId,
                        AffiliateName = affiliateName,
                        AddAdminCommand = new Command(async () =>
                            await NavigateToAdminSelectAsync(affiliateId, affiliateName)),
                        Admins = new ObservableCollection<AffiliateAdminMemberItem>(
                            admins.Select(a => new AffiliateAdminMemberItem
                            {
                                AffiliateAdminId = a.AffiliateAdminId,
                                MemberId = a.MemberId,
                                MemberCode = a.MemberCode,
                                AffiliateMemberV1Id = a.AffiliateMemberV1Id,
                                CalendarSeasonId = a.CalendarSeasonId,
                                FullName = !string.IsNullOrWhiteSpace(a.MemberFullname)
                                    ? a.MemberFullname
                                    : $"{a.MemberName} {a.MemberSurname}".Trim(),
                                Email = a.MemberEmail,
                            }))
                    };

                    // Delete commands are attached in a second pass because they need a reference
                    // to the finished groupItem that owns the row.
                    foreach (var member in groupItem.Admins)
                    {
                        var captured = member;
                        captured.DeleteCommand = new Command(async () => await DeleteAdminAsync(groupItem, captured));
                    }

                    groups.Add(groupItem);
                }

                // Both the master list and the filtered view are replaced on the main thread;
                // calling ApplyFilter reuses the current SearchText so an active search survives a
                // reload.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _allAffiliateGroups = new ObservableCollection<AffiliateAdminGroupItem>(groups);
                    ApplyFilter();
                });
            }
            catch (Exception ex)
            {
                // On any load failure both lists are emptied, so the page shows nothing rather
                // than stale groups.
                Console.WriteLine($"Error loading affiliate administrators: {ex.Message}");
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _allAffiliateGroups = new ObservableCollection<AffiliateAdminGroupItem>();
                    AffiliateGroups = new ObservableCollection<AffiliateAdminGroupItem>();
                });
            }
        }
        finally
        {
            // The inner catch swallows all exceptions, so this finally always releases the
            // semaphore; IsBusy is cleared by a posted call that may run after the release.
            _loadLock.Release();
            MainThread.BeginInvokeOnMainThread(() => IsBusy = false);
        }
    }

    private static async Task NavigateToAdminSelectAsync(int affiliateId, string affiliateName)
    {
        // The affiliate name is escaped because it travels as a query value, e.g. "A & B" becomes
        // "A%20%26%20B", keeping the ampersand from splitting the query.
        await Shell.Current.GoToAsync(
            $"federationaffiliateadminmemberselect?associationFederationAffiliateId={affiliateId}&affiliateName={Uri.EscapeDataString(affiliateName)}");
    }

    private async Task HandleAdminMemberSelectedAsync(AffiliateAdminMemberSelectedMessage message)
    {
        try
        {
            // A current season is required because every new admin row is stamped with its
            // CalendarSeasonId, which later forms part of the remote delete key.
            var currentCalendarSeason = await _sqliteCalendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
            if (currentCalendarSeason == null)
            {
                await _alertService.ShowAsync("Error", "No active calendar season found. Please sync your data and try again.", "OK");
                // Returns before any insert, so no partial work is done when no season exists.
                return;
            }

            // Members are processed one at a time; if a local insert or audit write throws, the
            // outer catch ends the loop, so earlier members stay saved but the reload below is
            // skipped.
            foreach (var member in message.SelectedMembers)
            {
                var fullName = !string.IsNullOrWhiteSpace(member.MemberFullname)
                    ? member.MemberFullname
                    : $"{member.Name} {member.Surname}".Trim();

                // The row is marked SyncRequired; email prefers Email and falls back to
                // MemberEmail, and a missing AffiliateMemberV1Id is stored as 0.
                var newAdmin = new SqliteAffiliateAdmin
                {
                    AssociationFederationAffiliateId = message.AssociationFederationAffiliateId,
                    AdminAffiliateName = message.AffiliateName,
                    AffiliateMemberV1Id = member.AffiliateMemberV1Id ?? 0,
                    CalendarSeasonId = currentCalendarSeason.CalendarSeasonId,
                    MemberId = member.MemberId,
                    MemberCode = member.MemberCode,
                    MemberName = member.Name ?? string.Empty,
                    MemberSurname = member.Surname ?? string.Empty,
                    MemberEmail = member.Email ?? member.MemberEmail,
                    MemberFullname = fullName,
                    SyncRequired = true
                };

                // The local insert comes first so the admin exists on the device even if every
                // remote step after it fails.
                await _sqliteAffiliateAdminService.AddAsync(newAdmin);

                // A null success flag records a change that has not yet been confirmed remotely.
                var entityUpdate = new SqliteEntityUpdate
                {
                    EntityUpdated = nameof(WelvaDor.Data.EntityUpdateType.AffiliateAdmin),
                    IsSyncToSqlServerSuccess = null
                };
                await _entityUpdateService.AddAsync(entityUpdate);

                try
                {
                    // Syncs only this one new row, not all pending rows.
                    var synced = await _dataSyncUpService.SyncUpAffiliateAdminsAsync(new List<SqliteAffiliateAdmin> { newAdmin });
                    if (synced)
                    {
                        // The success flag is set in memory and then persisted; a failed persist
                        // is only logged, so role sync still runs.
                        entityUpdate.IsSyncToSqlServerSuccess = true;
                        try { await _entityUpdateService.UpdateAsync(entityUpdate); }
                        catch (Exception updateEx) { Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] Post-sync entity update failed: {updateEx.Message}"); }
                        // Any exception from role sync falls into the sync catch below and is
                        // logged, leaving the admin row itself already synced.
                        await _adminRoleSyncService.SyncAdminRoleAsync(memberId: newAdmin.MemberId, memberEmail: newAdmin.MemberEmail);
                    }
                    else
                    {
                        // The local row keeps SyncRequired set and the audit flag stays null.
                        Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] SyncUpAffiliateAdminsAsync returned false for MemberId={newAdmin.MemberId}. Will retry on next sync.");
                    }
                }
                catch (Exception syncEx)
                {
                    Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] Remote admin sync failed (will retry on next sync): {syncEx.Message}");
                }
            }

            // A full reload rebuilds every group from SQLite, so the new rows appear with their
            // stored ids and delete commands.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] Error adding affiliate admin: {ex.Message}");
            // Only failures outside the per-member remote block reach here, such as the season
            // lookup or a local write.
            await _alertService.ShowAsync("Error", $"Failed to add administrator: {ex.Message}", "OK");
        }
    }

    private async Task HandleOfficialSelectedAsync(Models.FederationOfficialSelectedMessage message)
    {
        // ConfigureAwait(false) means later steps may run off the UI thread, hence the alert and
        // collection edits are marshalled to the main thread.
        var currentCalendarSeason = await _sqliteCalendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync().ConfigureAwait(false);
        if (currentCalendarSeason == null)
        {
            await MainThread.InvokeOnMainThreadAsync(() => _alertService.ShowAsync("Error", "No active calendar season found. Please sync your data and try again.", "OK"));
            return;
        }

        // The group is looked up in the master list; if the affiliate is not loaded, the message
        // is ignored and nothing is saved.
        var group = _allAffiliateGroups.FirstOrDefault(g => g.AssociationFederationAffiliateId == message.AssociationFederationAffiliateId);
        if (group == null) return;

        foreach (var official in message.SelectedOfficials)
        {
            var fullName = !string.IsNullOrWhiteSpace(official.MemberFullname)
                ? official.MemberFullname
                : $"{official.MemberName} {official.MemberSurname}".Trim();

            // Officials carry no member id, member code or V1 id, so these are stored as 0 or
            // empty and the email is what identifies them to role sync.
            var newAdmin = new SqliteAffiliateAdmin
            {
                AssociationFederationAffiliateId = message.AssociationFederationAffiliateId,
                AdminAffiliateName = message.AffiliateName,
                AffiliateMemberV1Id = 0,
                CalendarSeasonId = currentCalendarSeason.CalendarSeasonId,
                MemberId = 0,
                MemberCode = string.Empty,
                MemberName = official.MemberName ?? string.Empty,
                MemberSurname = official.MemberSurname ?? string.Empty,
                MemberEmail = official.MemberEmail,
                MemberFullname = fullName,
                SyncRequired = true
            };

            // Same local-first insert, audit record and remote sync sequence as the member path.
            await _sqliteAffiliateAdminService.AddAsync(newAdmin);

            var entityUpdate = new SqliteEntityUpdate
            {
                EntityUpdated = nameof(WelvaDor.Data.EntityUpdateType.AffiliateAdmin),
                IsSyncToSqlServerSuccess = null
            };
            await _entityUpdateService.AddAsync(entityUpdate);

            try
            {
                var synced = await _dataSyncUpService.SyncUpAffiliateAdminsAsync(new List<SqliteAffiliateAdmin> { newAdmin });
                if (synced)
                {
                    entityUpdate.IsSyncToSqlServerSuccess = true;
                    try { await _entityUpdateService.UpdateAsync(entityUpdate); }
                    catch (Exception updateEx) { Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] Post-sync official entity update failed: {updateEx.Message}"); }
                    await _adminRoleSyncService.SyncAdminRoleAsync(memberId: newAdmin.MemberId, memberEmail: newAdmin.MemberEmail);
                }
                else
                {
                    Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] SyncUpAffiliateAdminsAsync returned false for official email={newAdmin.MemberEmail}. Will retry on next sync.");
                }
            }
            catch (Exception syncEx)
            {
                Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] Remote official admin sync failed (will retry on next sync): {syncEx.Message}");
            }

            // Instead of a reload, a row item is built from the same values and appended to the
            // existing group.
            var newAdminItem = new AffiliateAdminMemberItem
            {
                AffiliateAdminId = newAdmin.AffiliateAdminId,
                MemberId = newAdmin.MemberId,
                MemberCode = newAdmin.MemberCode,
                AffiliateMemberV1Id = newAdmin.AffiliateMemberV1Id,
                CalendarSeasonId = currentCalendarSeason.CalendarSeasonId,
                FullName = fullName,
                Email = newAdmin.MemberEmail,
            };

            // The delete command is bound to the group found above, which is the instance held in
            // the master list.
            newAdminItem.DeleteCommand = new Command(async () => await DeleteAdminAsync(group, newAdminItem));

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Adding raises CollectionChanged on the group, which refreshes its
                // AdminCountText.
                group.Admins.Add(newAdminItem);
            });
        }

        // Re-filters once after all additions are queued, so a search on an official's name or
        // email can now match the group.
        MainThread.BeginInvokeOnMainThread(ApplyFilter);
    }

    // -----------------------------------------------------------------------
    // Email
    // -----------------------------------------------------------------------

    private async Task SendAdminAssignmentEmailAsync(string toEmail, string fullName, string affiliateName)
    {
        try
        {
            var subject = $"You have been assigned as an Administrator for {affiliateName}";
            var body = $@"<p>Dear {fullName},</p>
<p>You have been assigned as an administrator for <strong>{affiliateName}</strong> on Almetor.</p>
<p>You now have administrative access for this affiliate. Please log in to the Almetor app to manage your responsibilities.</p>
<br/>
<p>Kind regards,<br/>The Almetor Administration Team</p>";
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Failed to send admin assignment email to {toEmail}: {ex.Message}");
        }
    }

    // -----------------------------------------------------------------------
    // Delete
    // -----------------------------------------------------------------------

    private async Task DeleteAdminAsync(AffiliateAdminGroupItem group, AffiliateAdminMemberItem admin)
    {
        // Cancelling leaves both the local row and the list untouched.
        bool confirmed = await _alertService.ConfirmAsync("Remove Administrator", $"Remove {admin.FullName} as an administrator?", "Remove", "Cancel");
        if (!confirmed) return;

        // The row is flagged locally and removed from the visible list immediately, whatever the
        // remote outcome.
        await _sqliteAffiliateAdminService.FlagDeleteAsync(admin.AffiliateAdminId);
        MainThread.BeginInvokeOnMainThread(() => group.Admins.Remove(admin));

        var entityUpdate = new SqliteEntityUpdate
        {
            EntityUpdated = nameof(WelvaDor.Data.EntityUpdateType.AffiliateAdmin),
            IsSyncToSqlServerSuccess = null
        };
        // Like the add paths, the audit record starts with a null success flag until the remote
        // delete is confirmed.
        await _entityUpdateService.AddAsync(entityUpdate);

        Console.WriteLine($"[DeleteAdminAsync] affiliateId={group.AssociationFederationAffiliateId} memberV1Id={admin.AffiliateMemberV1Id} seasonId={admin.CalendarSeasonId}");
        try
        {
            // The remote delete is keyed by affiliate id, V1 member id and season id rather than
            // the local AffiliateAdminId; rows added from officials carry a V1 id of 0.
            var remoteSuccess = await _dataSyncUpService.DeleteAffiliateAdminAsync(
                group.AssociationFederationAffiliateId,
                admin.AffiliateMemberV1Id,
                admin.CalendarSeasonId);

            if (remoteSuccess)
            {
                // The local row is hard-deleted only after remote success; otherwise the flagged
                // row stays for a later sync.
                await _sqliteAffiliateAdminService.DeleteAsync(admin.AffiliateAdminId);

                entityUpdate.IsSyncToSqlServerSuccess = true;
                try { await _entityUpdateService.UpdateAsync(entityUpdate); }
                catch (Exception updateEx) { Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] Post-delete entity update failed: {updateEx.Message}"); }
                // Role revocation has its own catch, so its failure does not undo or mask the
                // completed delete.
                try { await _adminRoleSyncService.DeleteAdminRoleAsync(memberId: admin.MemberId, memberEmail: admin.Email); }
                catch (Exception roleEx) { Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] Role revocation failed for {admin.Email}: {roleEx.Message}"); }
            }
            else
            {
                Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] DeleteAffiliateAdminAsync returned false for {admin.FullName}. Record flagged for retry on next sync.");
            }
        }
        catch (Exception syncEx)
        {
            Console.WriteLine($"[FederationAffiliateAdministratorsPageModel] Remote admin delete failed (will retry on next sync): {syncEx.Message}");
        }
    }

    // -----------------------------------------------------------------------
    // Search
    // -----------------------------------------------------------------------

    private void ApplyFilter()
    {
        // Null, empty or whitespace-only search text shows a copy of every group.
        if (string.IsNullOrWhiteSpace(SearchText))
        {
            AffiliateGroups = new ObservableCollection<AffiliateAdminGroupItem>(_allAffiliateGroups);
            return;
        }

        // Both sides are lower-cased for a case-insensitive substring match, e.g. "SMI" becomes
        // "smi" and matches "John Smith".
        var lower = SearchText.ToLower();
        // A group is kept if its name matches or any of its admins match; a kept group still shows
        // all its admins, not only the matching ones.
        var filtered = _allAffiliateGroups.Where(g =>
            g.AffiliateName.ToLower().Contains(lower) ||
            g.Admins.Any(a =>
                a.FullName.ToLower().Contains(lower) ||
                (a.MemberCode ?? string.Empty).ToLower().Contains(lower) ||
                (a.Email ?? string.Empty).ToLower().Contains(lower)));

        // A new collection each time, so the bound list is replaced rather than edited in place.
        AffiliateGroups = new ObservableCollection<AffiliateAdminGroupItem>(filtered);
    }

    // -----------------------------------------------------------------------
    // INotifyPropertyChanged
    // -----------------------------------------------------------------------

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

// ─── Item Models ──────────────────────────────────────────────────────────────

/// <summary>
/// A single affiliate with its nested list of current administrators.
/// </summary>
public class AffiliateAdminGroupItem : INotifyPropertyChanged
{
    /// <summary>Zero-based position in AffiliateGroups.</summary>
    public int Index { get; set; }

    public int AssociationFederationAffiliateId { get; set; }
    public string AffiliateName { get; set; } = string.Empty;
    public ICommand AddAdminCommand { get; set; }

    private ObservableCollection<AffiliateAdminMemberItem> _admins = new();

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public ObservableCollection<AffiliateAdminMemberItem> Admins
    {
        get => _admins;
        set
        {
            // Unhooks the old collection and hooks the new one, so only the current collection
            // drives count updates; assigning the same instance does nothing.
            if (_admins != value)
            {
                if (_admins != null)
                    _admins.CollectionChanged -= OnAdminsChanged;
                _admins = value;
                if (_admins != null)
                    _admins.CollectionChanged += OnAdminsChanged;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AdminCountText));
            }
        }
    }

    /// <summary>
    /// Any add, remove or reset on the current collection re-announces the count text.
    /// </summary>
    private void OnAdminsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(AdminCountText));
    }

    /// <summary>
    /// Singular only for exactly one, e.g. 0 gives "0 Administrators", 1 gives "1 Administrator"
    /// and 3 gives "3 Administrators".
    /// </summary>
    public string AdminCountText => Admins.Count == 1 ? "1 Administrator" : $"{Admins.Count} Administrators";

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
}

/// <summary>
/// A single administrator row item belonging to an affiliate group.
/// </summary>
public class AffiliateAdminMemberItem
{
    /// <summary>
    /// Local SQLite key used for flagging and deleting the row; AffiliateMemberV1Id and
    /// CalendarSeasonId below form part of the remote delete key.
    /// </summary>
    public int AffiliateAdminId { get; set; }
    public int MemberId { get; set; }
    public string MemberCode { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public int AffiliateMemberV1Id { get; set; }
    public int CalendarSeasonId { get; set; }

    /// <summary>Command to delete this admin record.</summary>
    public ICommand DeleteCommand { get; set; }

    public int AssociationFederationAffiliateId { get; set; }

    /// <summary>
    /// Derives two-letter initials from the member's full name.
    /// Single names produce one initial; names with two or more parts use the first and last.
    /// </summary>
    public string Initials
    {
        get
        {
            // Splitting with RemoveEmptyEntries ignores extra spaces, e.g. "mary  ann lee" gives
            // "ML", "cher" gives "C", and an empty name gives "?".
            var parts = FullName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
                return $"{parts[0][0]}{parts[^1][0]}".ToUpper();
            if (parts.Length == 1 && parts[0].Length > 0)
                return parts[0][0].ToString().ToUpper();
            return "?";
        }
    }
}
