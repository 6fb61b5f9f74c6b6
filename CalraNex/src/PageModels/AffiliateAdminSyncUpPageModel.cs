/*
 * Lists locally stored records flagged for upload across six sections (affiliate administrators,
 * teams, team members, current-season members, fixtures and fixture members). The user can upload
 * them to the server all at once or one section at a time, discard their flags, or sign out once
 * nothing is pending. LoadDataCoreAsync rebuilds every list from the SQLite services by replacing
 * each collection, and that replacement raises the Has* and CanExecute notifications the page
 * binds to. LoadAsync wraps it: when nothing is pending it runs a sync down when online and
 * navigates back. The discard commands end by calling LoadAsync, so clearing the last section
 * closes the page.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Helpers;
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace CalraNex.PageModels;

/// <summary>
/// PageModel for the Server Sync-Up page (Affiliate Admin).
/// Handles uploading locally modified data to the cloud.
/// </summary>
public partial class AffiliateAdminSyncUpPageModel : ObservableObject
{
    // Dependencies
    private readonly ISqliteAffiliateAdminService _affiliateAdminService;
    private readonly ISqliteLeagueService _leagueService;
    private readonly ISqliteAffiliateLeagueService _affiliateLeagueService;
    private readonly ISqliteAffiliateLeagueMemberService _affiliateLeagueMemberService;
    private readonly ISqliteCurrentSeasonMemberService _currentSeasonMemberService;
    private readonly ISqliteFederationFixtureService _fixtureService;
    private readonly ISqliteFixtureMemberService _fixtureMemberService;
    /// <summary>
    /// Supplies the starting IsOnline value and the ConnectivityChanged event the constructor
    /// subscribes to.
    /// </summary>
    private readonly IConnectivityService _connectivityService;
    /// <summary>
    /// The up service uploads one list per section; the down service refreshes local data after a
    /// full upload, or when the page opens with nothing pending.
    /// </summary>
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly IDataSyncDownService _dataSyncDownService;
    private readonly IAlertService _alertService;

    // Observable Properties
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(DiscardAffiliateAdminsCommand))]
    [NotifyCanExecuteChangedFor(nameof(DiscardLeaguesCommand))]
    [NotifyCanExecuteChangedFor(nameof(DiscardTeamsCommand))]
    [NotifyCanExecuteChangedFor(nameof(DiscardTeamMembersCommand))]
    [NotifyCanExecuteChangedFor(nameof(DiscardMembersCommand))]
    [NotifyCanExecuteChangedFor(nameof(DiscardFixtureMembersCommand))]
    [NotifyCanExecuteChangedFor(nameof(DiscardFixturesCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpNowCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncAndLogoutCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpAffiliateAdminsCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpTeamsCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpTeamMembersCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpMembersCommand))]
    private bool _isBusy;

    /// <summary>
    /// The upload commands depend on this value; the discard commands do not read it, so they stay
    /// usable offline.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SyncUpNowCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncAndLogoutCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpAffiliateAdminsCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpTeamsCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpTeamMembersCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpMembersCommand))]
    private bool _isOnline;

    /// <summary>
    /// Holds only administrator rows flagged for sync. Reassigning the collection, not editing its
    /// items, is what refreshes HasAffiliateAdmins, the pending totals and the two whole-page
    /// commands.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAffiliateAdmins))]
    [NotifyPropertyChangedFor(nameof(HasNoPendingSync))]
    [NotifyPropertyChangedFor(nameof(HasPendingSync))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpNowCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncAndLogoutCommand))]
    private ObservableCollection<SqliteAffiliateAdmin> _affiliateAdmins = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLeagues))]
    private ObservableCollection<SqliteLeague> _leagues = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTeams))]
    [NotifyPropertyChangedFor(nameof(HasNoPendingSync))]
    [NotifyPropertyChangedFor(nameof(HasPendingSync))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpNowCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncAndLogoutCommand))]
    private ObservableCollection<SqliteAffiliateLeague> _teams = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTeamMembers))]
    [NotifyPropertyChangedFor(nameof(HasNoPendingSync))]
    [NotifyPropertyChangedFor(nameof(HasPendingSync))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpNowCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncAndLogoutCommand))]
    private ObservableCollection<SqliteAffiliateLeagueMember> _teamMembers = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMembers))]
    [NotifyPropertyChangedFor(nameof(HasNoPendingSync))]
    [NotifyPropertyChangedFor(nameof(HasPendingSync))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpNowCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncAndLogoutCommand))]
    private ObservableCollection<SqliteCurrentSeasonMember> _members = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFixtureMemberUpdates))]
    [NotifyPropertyChangedFor(nameof(HasNoPendingSync))]
    [NotifyPropertyChangedFor(nameof(HasPendingSync))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpNowCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncAndLogoutCommand))]
    private ObservableCollection<SqliteFixtureMember> _fixtureMemberUpdates = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFixtures))]
    [NotifyPropertyChangedFor(nameof(HasNoPendingSync))]
    [NotifyPropertyChangedFor(nameof(HasPendingSync))]
    [NotifyCanExecuteChangedFor(nameof(SyncUpNowCommand))]
    [NotifyCanExecuteChangedFor(nameof(SyncAndLogoutCommand))]
    private ObservableCollection<SqliteFederationFixture> _fixtures = [];

    // IAsyncRelayCommands for page-level use
    public IAsyncRelayCommand SyncUpAffiliateAdminsCommand { get; }
    /// <summary>
    /// These commands are built by hand in the constructor, each with its own CanExecute method,
    /// while SyncUpNowCommand and the discard commands are generated from the attributed methods
    /// below.
    /// </summary>
    public IAsyncRelayCommand SyncUpTeamsCommand { get; }
    public IAsyncRelayCommand SyncUpTeamMembersCommand { get; }
    public IAsyncRelayCommand SyncUpMembersCommand { get; }
    public IAsyncRelayCommand SyncAndLogoutCommand { get; }


    public AffiliateAdminSyncUpPageModel(
        ISqliteAffiliateAdminService affiliateAdminService,
        ISqliteLeagueService leagueService,
        ISqliteAffiliateLeagueService affiliateLeagueService,
        ISqliteAffiliateLeagueMemberService affiliateLeagueMemberService,
        ISqliteCurrentSeasonMemberService currentSeasonMemberService,
        ISqliteFederationFixtureService fixtureService,
        ISqliteFixtureMemberService fixtureMemberService,
        IConnectivityService connectivityService,
        IDataSyncUpService dataSyncUpService,
        IDataSyncDownService dataSyncDownService,
        IAlertService alertService)
    {
        _affiliateAdminService = affiliateAdminService;
        _leagueService = leagueService;
        _affiliateLeagueService = affiliateLeagueService;
        _affiliateLeagueMemberService = affiliateLeagueMemberService;
        _currentSeasonMemberService = currentSeasonMemberService;
        _connectivityService = connectivityService;
        _dataSyncUpService = dataSyncUpService;
        _dataSyncDownService = dataSyncDownService;
        _fixtureService = fixtureService;
        _fixtureMemberService = fixtureMemberService;
        _alertService = alertService;

        // Set initial connectivity state from current network
        _isOnline = _connectivityService.IsOnline;
        // The initial value above is written to the field, so no change notifications fire while
        // the commands are still unassigned. Later changes come from this event and are posted to
        // the main thread, where setting IsOnline raises PropertyChanged and CanExecuteChanged for
        // the bound buttons.
        _connectivityService.ConnectivityChanged += (_, isOnline) =>
            MainThread.BeginInvokeOnMainThread(() => IsOnline = isOnline);

        // All four section uploads share CanSyncUpSection, so their buttons enable and disable
        // together as IsOnline or IsBusy changes.
        SyncUpAffiliateAdminsCommand = new AsyncRelayCommand(SyncUpAffiliateAdminsAsync, CanSyncUpSection);
        SyncUpTeamsCommand = new AsyncRelayCommand(SyncUpTeamsAsync, CanSyncUpSection);
        SyncUpTeamMembersCommand = new AsyncRelayCommand(SyncUpTeamMembersAsync, CanSyncUpSection);
        SyncUpMembersCommand = new AsyncRelayCommand(SyncUpMembersAsync, CanSyncUpSection);
        SyncAndLogoutCommand = new AsyncRelayCommand(SyncAndLogoutAsync, CanSyncAndLogout);
    }

    /// <summary>
    /// Refreshes every list and, if none has pending rows, restores server data and leaves the
    /// page. A call made while another busy operation runs returns at once without refreshing
    /// anything.
    /// </summary>
    [RelayCommand]
    private async Task LoadAsync()
    {
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            await LoadDataCoreAsync();

            // Auto-navigate back when there is nothing to sync up.
            if (HasNoPendingSync)
            {
                // Restore server data to the local DB for offline resilience
                var userEmail = await SecureStorage.GetAsync("auth_email");
                // Roles come from the comma-separated "user_roles" entry, trimmed, with empty
                // parts dropped: "A, B," becomes ["A", "B"]. If that entry is missing or empty,
                // the single "user_role" entry is used instead, or an empty string when that is
                // missing too.
                var rolesCsv = await SecureStorage.GetAsync("user_roles");
                var userRoles = string.IsNullOrEmpty(rolesCsv)
                    ? (IReadOnlyList<string>)new[] { await SecureStorage.GetAsync("user_role") ?? string.Empty }
                    : rolesCsv.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).ToArray();

                // Offline, the sync down is skipped but navigation still happens, so the page is
                // not left open with nothing to show.
                if (IsOnline)
                    await _dataSyncDownService.RunSyncRoutineAsync(userEmail, userRoles);

                await Shell.Current.GoToAsync("..");
            }
        }
        catch (Exception ex)
        {
            // Failures from loading, sync down or navigation are only logged. IsBusy is still
            // reset in finally and the page remains on screen.
            FileLogger.Log($"[LoadAsync] EXCEPTION: {ex.GetType().Name} - {ex.Message}");
            FileLogger.Log($"[LoadAsync] StackTrace: {ex.StackTrace}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Rebuilds all six pending lists without touching IsBusy or navigation, so the section uploads
    /// can call it directly to refresh after uploading. Exceptions are not caught here and pass to
    /// the caller.
    /// </summary>
    private async Task LoadDataCoreAsync()
    {
        FileLogger.Log("[LoadDataCoreAsync] Starting...");

        // Get the affiliates where the current user is an Affiliate Admin
        var adminAffiliates = (await _affiliateAdminService.GetSqliteAdminAffiliatesByUserAsync()).ToList();
        FileLogger.Log($"[LoadDataCoreAsync] adminAffiliates={adminAffiliates.Count}, syncRequired={adminAffiliates.Count(a => a.SyncRequired == true)}");
        // Only flagged administrators are listed, but the affiliate ids below come from every
        // administrator row. For example, with three affiliates of which one is flagged, the list
        // shows one row while three ids scope the team and member queries.
        AffiliateAdmins = new ObservableCollection<SqliteAffiliateAdmin>(adminAffiliates.Where(a => a.SyncRequired == true));

        var affiliateIds = adminAffiliates.Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();
        FileLogger.Log($"[LoadDataCoreAsync] affiliateIds={string.Join(",", affiliateIds)}");

        // Get the teams (affiliate leagues) for those affiliates
        var teams = (await _affiliateLeagueService.GetSqliteAffiliateLeaguesSyncRequiredFromSqliteAsync(affiliateIds))
            .DistinctBy(t => t.AffiliateLeagueV1Id)
            .ToList();
        // DistinctBy keeps the first row per AffiliateLeagueV1Id, so two rows with id 7 yield one
        // team, and that team's members are fetched once.
        FileLogger.Log($"[LoadDataCoreAsync] uniqueTeams={teams.Count}");
        Teams = new ObservableCollection<SqliteAffiliateLeague>(teams);

        // Gather team members across all affiliate leagues
        var allTeamMembers = new List<SqliteAffiliateLeagueMember>();
        // Team members are read only for teams in the sync-required list, one query per team. A
        // null result is skipped, and the combined list is then filtered to flagged rows.
        foreach (var team in teams)
        {
            var members = await _affiliateLeagueMemberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(team.AffiliateLeagueV1Id);
            if (members != null)
                allTeamMembers.AddRange(members);
        }
        TeamMembers = new ObservableCollection<SqliteAffiliateLeagueMember>(allTeamMembers.Where(m => m.SyncRequired == true));
        FileLogger.Log($"[LoadDataCoreAsync] TeamMembers(syncRequired)={TeamMembers.Count}");

        // Get members per affiliate scope
        var members2 = await _currentSeasonMemberService.GetSqliteCurrentSeasonMembersAsync(affiliateIds);
        // Current-season members use the same affiliate scope and are filtered to flagged rows
        // here. The fixture and fixture-member queries below are shown unfiltered, because those
        // queries are asked for sync-required rows.
        Members = new ObservableCollection<SqliteCurrentSeasonMember>(members2.Where(m => m.SyncRequired == true));
        FileLogger.Log($"[LoadDataCoreAsync] Members(syncRequired)={Members.Count}");

        // Get the fixture members that require sync
        var fixtureMemberUpdates = await _fixtureMemberService.GetFixtureMembersSyncRequiredAsync();
        FixtureMemberUpdates = new ObservableCollection<SqliteFixtureMember>(fixtureMemberUpdates);
        FileLogger.Log($"[LoadDataCoreAsync] FixtureMemberUpdates={FixtureMemberUpdates.Count}");

        // Get the fixtures that require sync
        var fixtures = await _fixtureService.GetFixturesSyncRequiredAsync();
        Fixtures = new ObservableCollection<SqliteFederationFixture>(fixtures);
        FileLogger.Log($"[LoadDataCoreAsync] Fixtures={Fixtures.Count}");
        FileLogger.Log($"[LoadDataCoreAsync] HasPendingSync={HasPendingSync}, HasNoPendingSync={HasNoPendingSync}");
    }

    /// <summary>
    /// Uses the same rule as CanSyncUpSection. It does not check whether anything is pending, so
    /// the button can run with every list empty.
    /// </summary>
    private bool CanSyncUpNow() => IsOnline && !IsBusy;

    [RelayCommand(CanExecute = nameof(CanSyncUpNow))]
    private async Task SyncUpNowAsync()
    {
        // Repeats the CanExecute test because the command's Execute can be called without
        // consulting it.
        if (IsBusy || !IsOnline) return;
        var confirmed = await _alertService.ConfirmAsync(
            "Sync Now",
            "This will upload all pending changes to the server. Do you want to continue?",
            "Sync",
            "Cancel");
        if (!confirmed) return;

        // Set only after confirmation, so cancelling never changes the busy state.
        IsBusy = true;
        try
        {
            // The uploads of every listed section run in sequence. If one throws, the remaining
            // uploads, the sync down and the navigation are all skipped, and the page stays open.
            await _dataSyncUpService.SyncUpAffiliateAdminsAsync(AffiliateAdmins.ToList());
            await _dataSyncUpService.SyncUpMembersAsync(Members.ToList());
            await _dataSyncUpService.SyncUpAffiliateLeagueMembersAsync(TeamMembers.ToList());
            await _dataSyncUpService.SyncUpAffiliateLeaguesAsync(Teams.ToList());
            await _dataSyncUpService.SyncUpFederationFixturesAsync(Fixtures.ToList());
            await _dataSyncUpService.SyncUpFixtureMembersAsync(FixtureMemberUpdates.ToList());

            // Automatically sync down after successful sync up
            FileLogger.Log("[SyncUpNowAsync] Sync up succeeded — triggering sync down.");
            // Unlike LoadAsync, this sync down does not test IsOnline; CanSyncUpNow required it
            // before the uploads started.
            var userEmail = await SecureStorage.GetAsync("auth_email");
            var rolesCsv = await SecureStorage.GetAsync("user_roles");
            var userRoles = string.IsNullOrEmpty(rolesCsv)
                ? (IReadOnlyList<string>)new[] { await SecureStorage.GetAsync("user_role") ?? string.Empty }
                : rolesCsv.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).ToArray();
            await _dataSyncDownService.RunSyncRoutineAsync(userEmail, userRoles);

            // Navigate back
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
            // A failure is written only to the console. No alert is shown and the lists are not
            // reloaded, so they keep showing what they held before the attempt.
            System.Console.WriteLine($"Error during sync: {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Each Has* value is computed from Count when read, and the UI sees a new value only when the
    /// matching collection property is reassigned.
    /// </summary>
    public bool HasAffiliateAdmins => AffiliateAdmins.Count > 0;
    public bool HasLeagues => Leagues.Count > 0;
    public bool HasTeams => Teams.Count > 0;
    public bool HasTeamMembers => TeamMembers.Count > 0;
    public bool HasMembers => Members.Count > 0;
    public bool HasFixtureMemberUpdates => FixtureMemberUpdates.Count > 0;
    public bool HasFixtures => Fixtures.Count > 0;
    /// <summary>
    /// Six lists count here; Leagues is not among them, so it never blocks sign-out or the
    /// automatic return in LoadAsync.
    /// </summary>
    public bool HasNoPendingSync =>
        !HasAffiliateAdmins &&
        !HasTeams &&
        !HasTeamMembers &&
        !HasMembers &&
        !HasFixtureMemberUpdates &&
        !HasFixtures;

    /// <summary>True when there IS pending work.</summary>
    public bool HasPendingSync => !HasNoPendingSync;

    /// <summary>
    /// Shared by every discard command, and re-queried whenever IsBusy changes through the
    /// attributes on _isBusy.
    /// </summary>
    private bool IsNotBusy => !IsBusy;

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    private async Task DiscardAffiliateAdminsAsync()
    {
        var confirmed = await _alertService.ConfirmAsync(
            "Discard Administrators",
            "This will clear all affiliate administrators from the list. Continue?",
            "Discard",
            "Cancel");
        if (!confirmed) return;
        // Clearing the flag is what drops the administrator from the pending list when
        // LoadDataCoreAsync reruns.
        foreach (var admin in AffiliateAdmins.ToList())
            await _affiliateAdminService.ResetAffiliateAdminSyncUpAsync(admin);
        // Because the refresh goes through LoadAsync, clearing the last pending section makes the
        // page sync down when online and navigate back.
        await LoadAsync();
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    private async Task DiscardLeaguesAsync()
    {
        var confirmed = await _alertService.ConfirmAsync(
            "Discard Leagues",
            "This will clear all leagues from the list. Continue?",
            "Discard",
            "Cancel");
        if (!confirmed) return;
        Leagues.Clear();
        await LoadAsync();
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    private async Task DiscardTeamsAsync()
    {
        var confirmed = await _alertService.ConfirmAsync(
            "Discard Teams",
            "This will mark all pending teams as no longer requiring sync. Continue?",
            "Discard",
            "Cancel");
        if (!confirmed) return;
        // Iterating a copy keeps the loop valid even if the collection changes during the awaited
        // updates.
        foreach (var team in Teams.ToList())
        {
            team.SyncRequired = false;
            await _affiliateLeagueService.UpdateAffiliateLeagueSyncRequiredAsync(team);
        }
        await LoadAsync();
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    private async Task DiscardTeamMembersAsync()
    {
        var confirmed = await _alertService.ConfirmAsync(
            "Discard Team Members",
            "This will clear all team members from the list. Continue?",
            "Discard",
            "Cancel");
        if (!confirmed) return;
        foreach (var member in TeamMembers.ToList())
        {
            // Clearing the flag is what drops the team member from the pending list when
            // LoadDataCoreAsync reruns.
            member.SyncRequired = false;
            await _affiliateLeagueMemberService.UpdateAsync(member);
        }
        await LoadAsync();
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    private async Task DiscardMembersAsync()
    {
        var confirmed = await _alertService.ConfirmAsync(
            "Discard Members",
            "This will mark all pending members as no longer requiring sync. Continue?",
            "Discard",
            "Cancel");
        if (!confirmed) return;
        // The discard methods never set IsBusy, so other commands stay enabled during these awaits
        // until LoadAsync starts.
        foreach (var member in Members.ToList())
        {
            member.SyncRequired = false;
            await _currentSeasonMemberService.UpdateMemberAsync(member);
        }
        await LoadAsync();
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    private async Task DiscardFixtureMembersAsync()
    {
        var confirmed = await _alertService.ConfirmAsync(
            "Discard Fixture Members",
            "This will clear all pending fixture member changes. Continue?",
            "Discard",
            "Cancel");
        if (!confirmed) return;
        foreach (var update in FixtureMemberUpdates.ToList())
        {
            update.SyncRequired = false;
            await _fixtureMemberService.UpdateAsync(update);
        }
        await LoadAsync();
    }

    [RelayCommand(CanExecute = nameof(IsNotBusy))]
    private async Task DiscardFixturesAsync()
    {
        var confirmed = await _alertService.ConfirmAsync(
            "Discard Fixtures",
            "This will mark all pending fixture changes as no longer requiring sync. Continue?",
            "Discard",
            "Cancel");
        if (!confirmed) return;
        foreach (var fixture in Fixtures.ToList())
        {
            fixture.SyncRequired = false;
            await _fixtureService.UpdateAsync(fixture);
        }
        await LoadAsync();
    }

    /// <summary>
    /// Shared by the four section upload commands. Like CanSyncUpNow, it ignores whether the
    /// section has any rows.
    /// </summary>
    private bool CanSyncUpSection() => IsOnline && !IsBusy;

    /// <summary>
    /// Uploads one section and then refreshes with LoadDataCoreAsync rather than LoadAsync. The
    /// page therefore neither syncs down nor navigates back, even when this clears the last pending
    /// section. There is no confirmation dialog and no re-check of IsOnline here.
    /// </summary>
    private async Task SyncUpAffiliateAdminsAsync()
    {
        IsBusy = true;
        try
        {
            await _dataSyncUpService.SyncUpAffiliateAdminsAsync(AffiliateAdmins.ToList());
            await LoadDataCoreAsync();
        }
        catch (Exception ex) { System.Console.WriteLine($"Error syncing up administrators: {ex.Message}"); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Follows the same pattern as the administrator upload: if the upload throws, the reload is
    /// skipped and the list keeps its previous rows.
    /// </summary>
    private async Task SyncUpTeamsAsync()
    {
        IsBusy = true;
        try
        {
            await _dataSyncUpService.SyncUpAffiliateLeaguesAsync(Teams.ToList());
            await LoadDataCoreAsync();
        }
        catch (Exception ex) { System.Console.WriteLine($"Error syncing up teams: {ex.Message}"); }
        finally { IsBusy = false; }
    }

    private async Task SyncUpTeamMembersAsync()
    {
        IsBusy = true;
        try
        {
            await _dataSyncUpService.SyncUpAffiliateLeagueMembersAsync(TeamMembers.ToList());
            await LoadDataCoreAsync();
        }
        catch (Exception ex) { System.Console.WriteLine($"Error syncing up team members: {ex.Message}"); }
        finally { IsBusy = false; }
    }

    private async Task SyncUpMembersAsync()
    {
        IsBusy = true;
        try
        {
            await _dataSyncUpService.SyncUpMembersAsync(Members.ToList());
            await LoadDataCoreAsync();
        }
        catch (Exception ex) { System.Console.WriteLine($"Error syncing up members: {ex.Message}"); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Enabled only when idle and nothing is pending, and re-queried through the collection and
    /// IsBusy attributes. IsOnline is not part of the test, so signing out needs no connection.
    /// </summary>
    private bool CanSyncAndLogout() => !IsBusy && HasNoPendingSync;

    private async Task SyncAndLogoutAsync()
    {
        // Re-checks the CanExecute rule, since Execute can run without it.
        if (IsBusy || !HasNoPendingSync) return;

        var confirmed = await _alertService.ConfirmAsync(
            "Sync & Sign Out",
            "All changes have been synced. Would you like to sign out?",
            "Sign Out",
            "Cancel");
        if (!confirmed) return;
        
        IsBusy = true;
        try
        {
            // Logout runs only when the current shell is an AppShell; with any other shell, the
            // command does nothing after confirmation.
            if (Shell.Current is AppShell appShell)
            {
                await appShell.PerformLogoutAsync();
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Error during sync & logout: {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }
}
