/*
 * Edits one affiliate league. Shell navigation supplies the league id, then LoadLeagueAsync reads
 * the league and the active current-season members from local SQLite to fill the name, gender,
 * Manager and Coach fields. SaveAsync works in two phases. First it writes the league to SQLite,
 * queues an entity-update record, and pushes the league to SQL Server when online. Then it adds or
 * removes the TeamManagerCoach member role for whichever slot changed, locally and, when online,
 * remotely. The _previous* snapshot fields tie the phases together: load sets them, role sync
 * refreshes them, and SaveAsync copies them into locals first so both phases compare against the
 * loaded values.
 */
using System.Collections.ObjectModel;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using CalraNex.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using ISqliteAffiliateLeagueService = WelvaDor.Data.Services.Sqlite.Interface.ISqliteAffiliateLeagueService;
using ISqliteEntityUpdateService     = WelvaDor.Data.Services.Sqlite.Interface.ISqliteEntityUpdateService;

#nullable disable
namespace CalraNex.ViewModels.AffiliateAdmin;


public partial class AffiliateLeagueDetailViewModel : ObservableObject, IQueryAttributable
{
    /// <summary>
    /// Local SQLite services hold the working copy; the SqlServer services are only called when
    /// _connectivityService reports the device online.
    /// </summary>
    private readonly ISqliteAffiliateLeagueService                _sqliteAffiliateLeagueService;
    private readonly ISqlServerAffiliateLeagueService             _sqlServerAffiliateLeagueService;
    private readonly ISqliteEntityUpdateService                   _sqliteEntityUpdateService;
    private readonly IConnectivityService                         _connectivityService;
    private readonly IAlertService                                _alertService;
    private readonly ISqliteMemberRoleService                     _sqliteMemberRoleService;
    private readonly ISqliteAffiliateLeagueMemberService          _sqliteAffiliateLeagueMemberService;
    private readonly ISqliteAllCurrentSeasonMemberService         _sqliteAllCurrentSeasonMemberService;
    private readonly ISqlServerTeamManagerCoachRoleSyncService    _teamManagerCoachRoleSyncService;
    private readonly ISqlServerMemberRoleService                  _sqlServerMemberRoleService;

    /// <summary>
    /// Manager and Coach share this one role id, so one member in both slots holds the same role
    /// twice over. Every delete of a previous assignee therefore first checks that the member does
    /// not still fill the other slot.
    /// </summary>
    private const string TeamManagerCoachRoleId = "B84087CC-35A2-4556-A33B-6944E39FE27C";
    private const string TeamManagerCoachRoleName = "TeamManagerCoach";

    // Set from query attributes before LoadLeagueAsync is called
    private int _affiliateLeagueId;

    // Snapshots of the manager/coach values at the time the form was last loaded or saved.
    // Used to determine whether MemberRole replication to MSSQL is required.
    private int? _previousManagerMemberId;
    private string? _previousManagerEmail;
    private int? _previousCoachMemberId;
    private string? _previousCoachEmail;

    /// <summary>
    /// Changing the name also re-raises AffiliateLeagueNameHasError, so the error border clears as
    /// soon as text is typed after a failed save.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AffiliateLeagueNameHasError))]
    private string _affiliateLeagueName = string.Empty;

    [ObservableProperty]
    private GenderOption? _selectedGender;

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// Replaced with a new collection on each load rather than cleared, so bindings pick up the
    /// whole list at once.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<MemberOption> _members = new();

    /// <summary>
    /// Null means no Manager, which save treats as clearing the slot.
    /// </summary>
    [ObservableProperty]
    private MemberOption? _selectedManager;

    [ObservableProperty]
    private MemberOption? _selectedCoach;

    /// <summary>
    /// Not observable. SaveAsync raises the AffiliateLeagueNameHasError change itself, and the flag
    /// is never reset, so the error shows whenever the name is blank after the first save tap.
    /// </summary>
    private bool _saveAttempted;

    /// <summary>
    /// The SQL Server member role service arrives as memberRoleSyncService and is kept in
    /// _sqlServerMemberRoleService.
    /// </summary>
    public AffiliateLeagueDetailViewModel(
        ISqliteAffiliateLeagueService                   sqliteAffiliateLeagueService,
        WelvaDor.Data.Services.SqlServer.Interface.ISqlServerAffiliateLeagueService sqlServerAffiliateLeagueService,
        ISqliteCurrentSeasonMemberService               sqliteCurrentSeasonMemberService,
        ISqliteEntityUpdateService                      sqliteEntityUpdateService,
        IConnectivityService                            connectivityService,
        IAlertService                                   alertService,
        ISqlServerTeamManagerCoachRoleSyncService       teamManagerCoachRoleSyncService,
        ISqlServerMemberRoleService                     memberRoleSyncService,
        ISqliteMemberRoleService                        sqliteMemberRoleService,
        ISqliteAffiliateLeagueMemberService             sqliteAffiliateLeagueMemberService,
        ISqliteAllCurrentSeasonMemberService            sqliteAllCurrentSeasonMemberService)
    {
        _sqliteAffiliateLeagueService        = sqliteAffiliateLeagueService;
        _sqlServerAffiliateLeagueService     = sqlServerAffiliateLeagueService;
        _sqliteEntityUpdateService           = sqliteEntityUpdateService;
        _connectivityService                 = connectivityService;
        _alertService                        = alertService;
        _sqliteMemberRoleService             = sqliteMemberRoleService;
        _sqliteAffiliateLeagueMemberService  = sqliteAffiliateLeagueMemberService;
        _sqliteAllCurrentSeasonMemberService = sqliteAllCurrentSeasonMemberService;
        _teamManagerCoachRoleSyncService = teamManagerCoachRoleSyncService;
        _sqlServerMemberRoleService      = memberRoleSyncService;

        // Gender options
        Genders = new List<GenderOption>
        {
            new() { GenderId = 1, GenderName = "Female" },
            new() { GenderId = 2, GenderName = "Male" },
            new() { GenderId = 3, GenderName = "Not Specified" }
        };
    }

    public IReadOnlyList<GenderOption> Genders { get; }

    /// <summary>True when the save button was tapped but Affiliate League Name is empty — drives the border error style.</summary>
    public bool AffiliateLeagueNameHasError => _saveAttempted && string.IsNullOrWhiteSpace(AffiliateLeagueName);

    // ---------------------------------------------------------------
    // IQueryAttributable
    // ---------------------------------------------------------------

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // leagueId is passed as a navigation query attribute.
        string leagueIdValue;
        // A missing key returns early and keeps any id set earlier. A null value becomes an empty
        // string, which fails parsing below.
        if (query.TryGetValue("leagueId", out var id))
            leagueIdValue = id?.ToString() ?? string.Empty;
        else
            return;

        // A non-numeric value such as "abc" fails TryParse, and _affiliateLeagueId keeps its
        // previous value.
        if (int.TryParse(leagueIdValue, out var leagueId))
        {
            _affiliateLeagueId = leagueId;
        }
    }

    // ---------------------------------------------------------------
    // Data loading
    // ---------------------------------------------------------------

    /// <summary>
    /// Loads the league details from the local SQLite database using
    /// the affiliate league ID captured from navigation query attributes.
    /// </summary>
    public async Task LoadLeagueAsync()
    {
        // Re-entry guard: a second call while a load or save is running returns without doing
        // anything.
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            // ConfigureAwait(false) means the work after this await may continue off the UI
            // thread.
            var league = await _sqliteAffiliateLeagueService.GetSqliteAffiliateLeagueByIdAsync(_affiliateLeagueId)
                .ConfigureAwait(false);

            // An unknown id leaves every field at its current value; the finally block still
            // clears IsBusy.
            if (league is null) return;

            AffiliateLeagueName  = league.AffiliateLeagueName ?? string.Empty;
            // FirstOrDefault returns null when no option matches the stored GenderId.
            SelectedGender       = Genders.FirstOrDefault(g => g.GenderId == league.GenderId);

            // Load all current season members for Manager / Coach pickers
            var allMembers = await _sqliteAllCurrentSeasonMemberService.GetAllMembersAsync().ConfigureAwait(false);

            // Keeps only members whose IsActive is exactly true, sorted by FullName. Email and the
            // name parts fall back from the Member* fields to the plain fields and then to an
            // empty string, so Email is never null on an option.
            Members = new ObservableCollection<MemberOption>(
                allMembers
                    .Where(m => m.IsActive == true)
                    .Select(m => new MemberOption
                    {
                        MemberId   = m.MemberId,
                        FullName   = m.FullName,
                        Email      = !string.IsNullOrWhiteSpace(m.MemberEmail) ? m.MemberEmail : (m.Email ?? string.Empty),
                        MemberCode = m.MemberCode,
                        MemberName = !string.IsNullOrWhiteSpace(m.MemberName) ? m.MemberName : (m.Name ?? string.Empty),
                        MemberSurname = !string.IsNullOrWhiteSpace(m.MemberSurname) ? m.MemberSurname : (m.Surname ?? string.Empty),
                    })
                    .OrderBy(m => m.FullName));

            // Highlight the currently assigned Manager / Coach
            SelectedManager = Members.FirstOrDefault(m => m.MemberId == league.ManagerMemberId);
            // Selection is by id within the filtered list. An assigned member who is inactive or
            // missing gets a null selection while the snapshot below keeps the stored id, so a
            // later save sees that slot as changed to none.
            SelectedCoach   = Members.FirstOrDefault(m => m.MemberId == league.CoachMemberId);

            // Snapshot current values so that Save can detect changes
            _previousManagerMemberId = league.ManagerMemberId;
            // When SelectedManager is null but the league stores a ManagerMemberId, ResolveEmail
            // looks the email up by id in SQLite instead.
            _previousManagerEmail    = ResolveEmail(SelectedManager, league.ManagerMemberId);
            _previousCoachMemberId   = league.CoachMemberId;
            _previousCoachEmail      = ResolveEmail(SelectedCoach, league.CoachMemberId);
        }
        catch (Exception ex)
        {
            // Load failures are only logged, and the form keeps whatever values were set before
            // the exception.
            System.Console.WriteLine($"Error loading league: {ex.Message}");
        }
        finally
        {
            // Runs on every exit path, including the early return when the league is not found.
            IsBusy = false;
        }
    }

    // ---------------------------------------------------------------
    // Commands
    // ---------------------------------------------------------------

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Marking the attempt before validating makes a blank name show its error on this very
        // tap.
        _saveAttempted = true;
        OnPropertyChanged(nameof(AffiliateLeagueNameHasError));
        // A blank name or missing gender stops the save before IsBusy is set, so nothing is
        // written.
        if (string.IsNullOrWhiteSpace(AffiliateLeagueName) || SelectedGender is null)
            return;

        // Unlike LoadLeagueAsync, save does not check IsBusy before setting it.
        IsBusy = true;

        // Capture snapshots BEFORE DoAffiliateLeagueUpdateAsync mutates _previous* so the MemberRole push can compare against the original assigned values.
        var snapshotManagerMemberId = _previousManagerMemberId;
        var snapshotManagerEmail    = _previousManagerEmail;
        var snapshotCoachMemberId   = _previousCoachMemberId;
        var snapshotCoachEmail      = _previousCoachEmail;

        try
        {
            // ---------------------------------------------------------------
            // Phase 1 — Update support.AffiliateLeague (Member overview card details)
            // ---------------------------------------------------------------
            if (!await DoAffiliateLeagueUpdateAsync())
            {
                // False here only means the league row was not found; the user has already been
                // alerted and no role work runs.
                return;
            }

            // ---------------------------------------------------------------
            // Phase 2 — Sync member roles when Manager or Coach changed
            // ---------------------------------------------------------------
            if (!await DoSyncMemberRoleAsync(snapshotManagerMemberId, snapshotManagerEmail, snapshotCoachMemberId, snapshotCoachEmail))
            {
                // Role sync failed and was logged; the page stays open so the user can try again.
                return;
            }

            // Navigation goes through the main thread because earlier awaits using
            // ConfigureAwait(false) may have left this method on a background thread.
            await MainThread.InvokeOnMainThreadAsync(() => Shell.Current.GoToAsync(".."));
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] OUTER catch – Error saving league: {ex.GetType().Name}: {ex.Message}\n{ex}");
            // Catches anything thrown by the local league write, including
            // UpdateSqliteAffiliateLeagueAsync, which SaveLocallyAsync does not catch.
            await _alertService.ShowAsync("Error", $"Failed to save changes:\n{ex.GetType().Name}: {ex.Message}", "OK");
        }
        finally
        {
            // Reset even after an early return, so the save button is usable again.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Applies Manager/Coach MemberRole changes when the selection differs from the starting values
    /// captured at load time. Saves the roles locally, records SqliteEntityUpdates for them and, when
    /// IConnectivityService.IsOnline, pushes the changes to the remote SQL Server.
    /// </summary>
    private async Task<bool> DoSyncMemberRoleAsync(int? previousManagerMemberId, string? previousManagerEmail, int? previousCoachMemberId, string? previousCoachEmail)
    {
        try
        {
            // Compares nullable ids. For example, previous 5 and selected null counts as a change,
            // while null and null does not.
            var managerChanged = SelectedManager?.MemberId != previousManagerMemberId;
            var coachChanged   = SelectedCoach?.MemberId   != previousCoachMemberId;

            if (!managerChanged && !coachChanged)
            {
                // Nothing to do when neither slot changed; this also leaves the snapshot fields
                // untouched.
                return true;
            }

            // Local writes go first, so the role change is stored even if the device is offline or
            // the remote push fails.
            await SaveMemberRolesLocallyAsync(managerChanged, coachChanged, previousManagerMemberId, previousCoachMemberId);
            await RecordMemberRoleEntityUpdatesAsync(managerChanged, coachChanged);

            // Remote failures inside PushMemberRolesToRemoteAsync are caught per call, so this
            // branch always reaches the snapshot refresh below.
            if (_connectivityService.IsOnline)
            {
                await PushMemberRolesToRemoteAsync(managerChanged, coachChanged, previousManagerMemberId, previousManagerEmail, previousCoachMemberId, previousCoachEmail);
            }
            else
            {
                System.Console.WriteLine("[DoSyncMemberRoleAsync] Offline — member roles saved locally, will sync on next upload.");
            }

            // Update snapshots so the next upload can detect further changes accurately.
            _previousManagerMemberId = SelectedManager?.MemberId;
            // ResolveEmail returns the option's own email when it is not blank, and otherwise
            // falls back to a lookup by id.
            _previousManagerEmail    = ResolveEmail(SelectedManager, SelectedManager?.MemberId);
            _previousCoachMemberId   = SelectedCoach?.MemberId;
            _previousCoachEmail      = ResolveEmail(SelectedCoach, SelectedCoach?.MemberId);

            return true;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[DoSyncMemberRoleAsync] OUTER catch – {ex.GetType().Name}: {ex.Message}\n{ex}");
            // Any exception, local or remote, makes SaveAsync stop before navigating back, leaving
            // the snapshot fields as they were.
            return false;
        }
    }

    /// <summary>
    /// Applies Manager/Coach MemberRole changes to the local SQLite database.
    /// Removes the previously assigned Manager/Coach role for the OLD member and upserts the new Manager/Coach
    /// role for the NEW member.
    /// </summary>
    private async Task SaveMemberRolesLocallyAsync(bool managerChanged, bool coachChanged, int? previousManagerMemberId, int? previousCoachMemberId)
    {
        if (managerChanged)
        {
            // Skips the delete when the old Manager is now the Coach. For example, if Manager 7
            // moves to the Coach slot, deleting member 7's role would strip the role the Coach
            // slot still needs.
            if (previousManagerMemberId.HasValue && previousManagerMemberId != SelectedCoach?.MemberId)
            {
                await _sqliteMemberRoleService.DeleteMemberRoleAsync(previousManagerMemberId.Value, TeamManagerCoachRoleId);
                System.Console.WriteLine($"[SaveMemberRolesLocallyAsync] Removed Manager role (MemberId={previousManagerMemberId})");
            }

            // A cleared Manager slot only removes the old role; it adds none.
            if (SelectedManager is not null)
            {
                await _sqliteMemberRoleService.UpsertMemberRoleAsync(new SqliteMemberRole
                {
                    MemberId      = SelectedManager.MemberId,
                    RoleId        = TeamManagerCoachRoleId,
                    RoleName      = TeamManagerCoachRoleName,
                    MemberCode    = SelectedManager.MemberCode,
                    MemberName    = SelectedManager.MemberName,
                    MemberSurname = SelectedManager.MemberSurname,
                    MemberEmail   = SelectedManager.Email,
                });
                System.Console.WriteLine($"[SaveMemberRolesLocallyAsync] Upserted Manager role (MemberId={SelectedManager.MemberId})");
            }
        }

        if (coachChanged)
        {
            // Mirrors the Manager check: the old Coach keeps the role if they are now the Manager.
            if (previousCoachMemberId.HasValue && previousCoachMemberId != SelectedManager?.MemberId)
            {
                await _sqliteMemberRoleService.DeleteMemberRoleAsync(previousCoachMemberId.Value, TeamManagerCoachRoleId);
                System.Console.WriteLine($"[SaveMemberRolesLocallyAsync] Removed Coach role (MemberId={previousCoachMemberId})");
            }

            if (SelectedCoach is not null)
            {
                await _sqliteMemberRoleService.UpsertMemberRoleAsync(new SqliteMemberRole
                {
                    MemberId      = SelectedCoach.MemberId,
                    RoleId        = TeamManagerCoachRoleId,
                    RoleName      = TeamManagerCoachRoleName,
                    MemberCode    = SelectedCoach.MemberCode,
                    MemberName    = SelectedCoach.MemberName,
                    MemberSurname = SelectedCoach.MemberSurname,
                    MemberEmail   = SelectedCoach.Email,
                });
                System.Console.WriteLine($"[SaveMemberRolesLocallyAsync] Upserted Coach role (MemberId={SelectedCoach.MemberId})");
            }
        }
    }

    /// <summary>
    /// Records a SqliteEntityUpdate for each member-role entity affected by the Manager/Coach change so it can be synced later.
    /// </summary>
    private async Task RecordMemberRoleEntityUpdatesAsync(bool managerChanged, bool coachChanged)
    {
        // Writes one pending record per changed slot, so changing both slots adds two rows with
        // the same entity name and a null sync flag.
        if (managerChanged)
        {
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated           = "SqliteMemberRole",
                EntityUpdateDateTime    = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = null,   // null = not yet synced
            });
        }

        if (coachChanged)
        {
            await _sqliteEntityUpdateService.AddAsync(new SqliteEntityUpdate
            {
                EntityUpdated           = "SqliteMemberRole",
                EntityUpdateDateTime    = DateTime.UtcNow,
                IsSyncToSqlServerSuccess = null,
            });
        }
    }

    /// <summary>
    /// Pushes Manager/Coach member-role changes to the remote SQL Server. Only performed when IConnectivityService reports the device is online. Failures are logged and swallowed.
    /// </summary>
    private async Task PushMemberRolesToRemoteAsync(bool managerChanged, bool coachChanged, int? previousManagerMemberId, string? previousManagerEmail, int? previousCoachMemberId, string? previousCoachEmail)
    {
        if (managerChanged)
        {
            // A revoke also needs a non-blank email for the old Manager, so an assignee with no
            // resolvable email keeps the role on the server.
            if (previousManagerMemberId.HasValue && previousManagerMemberId != SelectedCoach?.MemberId && !string.IsNullOrWhiteSpace(previousManagerEmail))
            {
                // Each remote call has its own try/catch, so a failed revoke does not stop the
                // assignment or the Coach calls that follow.
                try
                {
                    await _sqlServerMemberRoleService.DeleteMemberRoleAsync(previousManagerMemberId.Value, TeamManagerCoachRoleId);
                    System.Console.WriteLine($"[PushMemberRolesToRemoteAsync] Remote Manager role revoked (MemberId={previousManagerMemberId})");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"[PushMemberRolesToRemoteAsync] Remote revoke Manager failed: {ex.Message}");
                }
            }

            // A new Manager without an email is assigned the role only locally.
            if (SelectedManager is not null && !string.IsNullOrWhiteSpace(SelectedManager.Email))
            {
                try
                {
                    await _sqlServerMemberRoleService.UpsertMemberRoleAsync(new SqliteMemberRole
                    {
                        MemberId      = SelectedManager.MemberId,
                        RoleId        = TeamManagerCoachRoleId,
                        RoleName      = TeamManagerCoachRoleName,
                        MemberCode    = SelectedManager.MemberCode,
                        MemberName    = SelectedManager.MemberName,
                        MemberSurname = SelectedManager.MemberSurname,
                        MemberEmail   = SelectedManager.Email,
                    });
                    System.Console.WriteLine($"[PushMemberRolesToRemoteAsync] Remote Manager role assigned (MemberId={SelectedManager.MemberId})");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"[PushMemberRolesToRemoteAsync] Remote assign Manager failed: {ex.Message}");
                }
            }
        }

        if (coachChanged)
        {
            // Same rules as the Manager revoke: the old Coach must not now be the Manager and must
            // have an email.
            if (previousCoachMemberId.HasValue && previousCoachMemberId != SelectedManager?.MemberId && !string.IsNullOrWhiteSpace(previousCoachEmail))
            {
                try
                {
                    await _sqlServerMemberRoleService.DeleteMemberRoleAsync(previousCoachMemberId.Value, TeamManagerCoachRoleId);
                    System.Console.WriteLine($"[PushMemberRolesToRemoteAsync] Remote Coach role revoked (MemberId={previousCoachMemberId})");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"[PushMemberRolesToRemoteAsync] Remote revoke Coach failed: {ex.Message}");
                }
            }

            // Options always carry a non-null Email, so this check only skips blank strings.
            if (SelectedCoach is not null && !string.IsNullOrWhiteSpace(SelectedCoach.Email))
            {
                try
                {
                    await _sqlServerMemberRoleService.UpsertMemberRoleAsync(new SqliteMemberRole
                    {
                        MemberId      = SelectedCoach.MemberId,
                        RoleId        = TeamManagerCoachRoleId,
                        RoleName      = TeamManagerCoachRoleName,
                        MemberCode    = SelectedCoach.MemberCode,
                        MemberName    = SelectedCoach.MemberName,
                        MemberSurname = SelectedCoach.MemberSurname,
                        MemberEmail   = SelectedCoach.Email,
                    });
                    System.Console.WriteLine($"[PushMemberRolesToRemoteAsync] Remote Coach role assigned (MemberId={SelectedCoach.MemberId})");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"[PushMemberRolesToRemoteAsync] Remote assign Coach failed: {ex.Message}");
                }
            }
        }
    }

    private async Task<bool> DoAffiliateLeagueUpdateAsync()
    {
        // The league is read again rather than reused from the load, so fields this page does not
        // edit carry the stored values into the update.
        var league = await _sqliteAffiliateLeagueService.GetSqliteAffiliateLeagueByIdAsync(_affiliateLeagueId);
        if (league is null)
        {
            System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] League not found for id={_affiliateLeagueId}");
            await _alertService.ShowAsync("Error", $"League not found (id={_affiliateLeagueId}).", "OK");
            return false;
        }

        // The local write runs before the entity-update record, so a throw here leaves no pending
        // record for an unchanged row.
        await SaveLocallyAsync(league);
        // The record is kept so PushToRemoteAsync can mark this exact row as synced.
        var leagueEntityUpdate = await RecordEntityUpdateAsync();

        if (_connectivityService.IsOnline)
        {
            // PushToRemoteAsync handles its own failures, so this method reports true whether or
            // not the server accepted the league.
            await PushToRemoteAsync(league, leagueEntityUpdate);
        }
        else
        {
            System.Console.WriteLine("[AffiliateLeagueDetailViewModel.SaveAsync] Offline — league saved locally, will sync on next upload.");
            // This is the only alert shown on the offline path; role changes in phase 2 add none
            // of their own.
            await _alertService.ShowAsync("Saved Offline", "League saved locally. Member roles will update when the server is next reached.", "OK");
        }

        return true;
    }

    /// <summary>
    /// Copies the form into the entity, which is then written with
    /// UpdateSqliteAffiliateLeagueAsync.
    /// </summary>
    private async Task SaveLocallyAsync(SqliteAffiliateLeague league)
    {
        league.AffiliateLeagueName = AffiliateLeagueName;
        // The null-forgiving operator relies on SaveAsync having rejected a null SelectedGender
        // before any save work starts.
        league.GenderId            = SelectedGender!.GenderId;
        // Saving always marks the league active, whatever was stored before.
        league.IsActive            = true;
        league.ManagerMemberId     = SelectedManager?.MemberId;
        league.ManagerFullname     = SelectedManager?.FullName;
        league.CoachMemberId       = SelectedCoach?.MemberId;
        league.CoachFullname       = SelectedCoach?.FullName;
        // Marks the row for upload; only a successful remote update in PushToRemoteAsync sets this
        // back to false.
        league.SyncRequired        = true;

        System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] Saving league to SQLite: AffiliateLeagueV1Id={league.AffiliateLeagueV1Id}");
        // Not wrapped in try/catch, so a failure here reaches SaveAsync's outer catch and aborts
        // the save.
        await _sqliteAffiliateLeagueService.UpdateSqliteAffiliateLeagueAsync(league);

        try
        {
            // A failure to update the member rows is logged and ignored, so the league row keeps
            // its new values either way.
            await _sqliteAffiliateLeagueMemberService.UpdateManagerCoachAsync(league.AffiliateLeagueV1Id, league.ManagerMemberId, league.CoachMemberId);
            System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] AffiliateLeagueMembers updated — ManagerMemberId={league.ManagerMemberId}, CoachMemberId={league.CoachMemberId}");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] Failed to update AffiliateLeagueMembers manager/coach: {ex.Message}");
        }
    }

    /// <summary>
    /// A null IsSyncToSqlServerSuccess marks the record as not yet synced.
    /// </summary>
    private async Task<SqliteEntityUpdate> RecordEntityUpdateAsync()
    {
        var leagueEntityUpdate = new SqliteEntityUpdate
        {
            EntityUpdated            = "AffiliateLeague",
            EntityUpdateDateTime     = DateTime.UtcNow,
            IsSyncToSqlServerSuccess = null,            // null = not yet synced
        };
        await _sqliteEntityUpdateService.AddAsync(leagueEntityUpdate);
        // Logs the id read back from the entity after AddAsync.
        System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] AffiliateLeague entity update added (id={leagueEntityUpdate.SqliteEntityUpdateId}).");
        return leagueEntityUpdate;
    }

    /// <summary>
    /// All exceptions are caught and reported as a sync warning, so the local save always stands.
    /// </summary>
    private async Task PushToRemoteAsync(SqliteAffiliateLeague league, SqliteEntityUpdate leagueEntityUpdate)
    {
        try
        {
            // Builds the server model from the freshly saved local league, so values from the form
            // and values from storage go out together.
            var sqlServerLeague = new SqlServerAffiliateLeague
            {
                AffiliateLeagueV1Id           = league.AffiliateLeagueV1Id,
                AffiliateLeagueName           = league.AffiliateLeagueName,
                AssociationFederationAffiliateId = league.AssociationFederationAffiliateId,
                LeagueId                      = league.LeagueId,
                GenderId                      = league.GenderId,
                IsActive                      = league.IsActive,
                CalendarSeasonId              = league.CalendarSeasonId,
                AffiliateLeagueDateFrom = league.AffiliateLeagueDateFrom,
                AffiliatLeagueDateTo = league.AffiliatLeagueDateTo ?? new DateTime(DateTime.Now.Year, 12, 31),
                ManagerMemberId               = league.ManagerMemberId,
                CoachMemberId                 = league.CoachMemberId
            };

            var remoteResult = await _sqlServerAffiliateLeagueService.UpdateSqlServerAffiliateLeagueAsync(sqlServerLeague).ConfigureAwait(false);

            // A false result is treated like a failure: the local row keeps SyncRequired true and
            // the entity update stays unsynced.
            if (remoteResult)
            {
                System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] Remote league update succeeded.");

                league.SyncRequired = false;
                // Failures while marking the row synced are only logged; the remote update has
                // already succeeded.
                try { await _sqliteAffiliateLeagueService.UpdateAffiliateLeagueSyncRequiredAsync(league); }
                catch (Exception postSyncLeagueEx) { System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] Post-sync SQLite league update failed: {postSyncLeagueEx.Message}"); }

                leagueEntityUpdate.IsSyncToSqlServerSuccess = true;
                try { await _sqliteEntityUpdateService.UpdateAsync(leagueEntityUpdate); }
                catch (Exception postSyncEntityEx) { System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] Post-sync league entity update failed: {postSyncEntityEx.Message}"); }

                // Manager / Coach role sync
                var memberRoleEntityUpdates = await SyncManagerCoachAsync(
                    _previousManagerMemberId, _previousManagerEmail,
                    _previousCoachMemberId,   _previousCoachEmail);
                System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] Manager/Coach roles synced ({memberRoleEntityUpdates.Count} entity update(s) added).");

                // Every record returned is marked as synced even though SyncSlotAsync catches
                // remote failures, and each update is tried on its own.
                foreach (var mreu in memberRoleEntityUpdates)
                {
                    try
                    {
                        mreu.IsSyncToSqlServerSuccess = true;
                        await _sqliteEntityUpdateService.UpdateAsync(mreu);
                    }
                    catch (Exception mreuEx)
                    {
                        System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] Post-sync member role entity update failed (id={mreu.SqliteEntityUpdateId}): {mreuEx.Message}");
                    }
                }

                // Shown only after a remote success; the warning paths below take its place
                // otherwise.
                await _alertService.ShowAsync("Success", "League details saved successfully.", "OK");
            }
            else
            {
                System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] UpdateSqlServerAffiliateLeagueAsync returned false.");
                await _alertService.ShowAsync("Server Sync Warning", "Saved locally but server returned failure. Member roles will sync on next upload.", "OK");
            }
        }
        catch (Exception syncEx)
        {
            System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SaveAsync] Remote sync failed (will retry on next sync): {syncEx.Message}\n{syncEx}");
            await _alertService.ShowAsync("Server Sync Warning", $"Saved locally but failed to sync to server.\n{syncEx.Message}", "OK");
        }
    }

    /// <summary>
    /// Handles Manager and Coach role sync for an affiliate league update:
    ///   1. Local SQLite: remove role for previous assignee,
    ///                    upsert new role for the current assignee.
    ///   2. Remote MSSQL: delete role for previous assignee,
    ///                    assign (or re-assign) role for the new assignee.
    /// Manager and Coach slots are treated as independent role assignments.
    /// </summary>
    private async Task<List<SqliteEntityUpdate>> SyncManagerCoachAsync(
        int?    previousManagerMemberId, string? previousManagerEmail,
        int?    previousCoachMemberId,   string? previousCoachEmail)
    {
        // The role id is passed as the slot label, so log lines from SyncSlotAsync show this id
        // for both the Manager and the Coach call.
        const string adminRoleRefSqlId = TeamManagerCoachRoleId;
        var        entityUpdates       = new List<SqliteEntityUpdate>();

        // Manager runs before Coach, and both append to the same list in that order.
        await SyncSlotAsync(adminRoleRefSqlId,
            previousManagerMemberId, previousManagerEmail, SelectedManager, entityUpdates);
        await SyncSlotAsync(adminRoleRefSqlId,
            previousCoachMemberId,   previousCoachEmail,   SelectedCoach,   entityUpdates);

        // Update snapshots for next Save
        _previousManagerMemberId = SelectedManager?.MemberId;
        _previousManagerEmail    = ResolveEmail(SelectedManager, SelectedManager?.MemberId);
        _previousCoachMemberId   = SelectedCoach?.MemberId;
        _previousCoachEmail      = ResolveEmail(SelectedCoach,   SelectedCoach?.MemberId);

        return entityUpdates;
    }

    /// <summary>
    /// Revokes the role for a previous assignee and assigns it to the current selection.
    /// </summary>
    private async Task SyncSlotAsync(
        string roleLabel,
        int?   previousMemberId, string? previousEmail,
        MemberOption? selectedMember,
        List<SqliteEntityUpdate> entityUpdates)
    {
        // Returns at once for an unchanged slot, including when both ids are null.
        if (previousMemberId == selectedMember?.MemberId) return;  // no change

        // ── Remove role for the previous assignee (local SQLite) ───────────────
        if (previousMemberId.HasValue && previousMemberId != SelectedManager?.MemberId && previousMemberId != SelectedCoach?.MemberId)
        {
            try
            {
                await _sqliteMemberRoleService.DeleteMemberRoleAsync(previousMemberId.Value, TeamManagerCoachRoleId);
                System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SyncSlotAsync] SqliteMemberRole removed for previous {roleLabel} (MemberId={previousMemberId})");
                // Created and added only after the local delete succeeds, so a failed delete adds
                // no record to the list.
                var entityUpdate = new SqliteEntityUpdate
                {
                    EntityUpdated            = "SqliteMemberRole",
                    EntityUpdateDateTime     = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = null,
                };
                await _sqliteEntityUpdateService.AddAsync(entityUpdate);
                entityUpdates.Add(entityUpdate);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SyncSlotAsync] Failed to remove SqliteMemberRole for previous {roleLabel}: {ex.Message}");
            }

            // The remote revoke runs even if the local delete failed, but only when the old
            // assignee has an email.
            if (!string.IsNullOrWhiteSpace(previousEmail))
            {
                try
                {
                    await _sqlServerMemberRoleService.DeleteMemberRoleAsync(previousMemberId.Value, TeamManagerCoachRoleId);
                    System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SyncSlotAsync] Remote role revoked for previous {roleLabel} (MemberId={previousMemberId})");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SyncSlotAsync] Role revocation failed for previous {roleLabel} {previousEmail}: {ex.Message}");
                }
            }
        }

        // ── Assign / confirm role for the current assignee ─────────────────────
        if (selectedMember is not null)
        {
            try
            {
                // Upserts even when this member already held the role, so the row's code, name and
                // email fields are refreshed.
                await _sqliteMemberRoleService.UpsertMemberRoleAsync(new SqliteMemberRole
                {
                    MemberId      = selectedMember.MemberId,
                    RoleId        = TeamManagerCoachRoleId,
                    RoleName      = TeamManagerCoachRoleName,
                    MemberCode    = selectedMember.MemberCode,
                    MemberName    = selectedMember.MemberName,
                    MemberSurname = selectedMember.MemberSurname,
                    MemberEmail   = selectedMember.Email,
                });
                System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SyncSlotAsync] SqliteMemberRole upserted for {roleLabel} (MemberId={selectedMember.MemberId})");
                var entityUpdate = new SqliteEntityUpdate
                {
                    EntityUpdated            = "SqliteMemberRole",
                    EntityUpdateDateTime     = DateTime.UtcNow,
                    IsSyncToSqlServerSuccess = null,
                };
                await _sqliteEntityUpdateService.AddAsync(entityUpdate);
                entityUpdates.Add(entityUpdate);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SyncSlotAsync] Failed to upsert SqliteMemberRole for {roleLabel}: {ex.Message}");
            }

            // The server assignment needs an email. A member without one gets the role locally,
            // and the record above is still marked synced by the caller.
            if (!string.IsNullOrWhiteSpace(selectedMember.Email))
            {
                try
                {
                    await _sqlServerMemberRoleService.UpsertMemberRoleAsync(new SqliteMemberRole
                    {
                        MemberId = selectedMember.MemberId,
                        RoleId   = TeamManagerCoachRoleId,
                        RoleName = TeamManagerCoachRoleName,
                        MemberCode    = selectedMember.MemberCode,
                        MemberName    = selectedMember.MemberName,
                        MemberSurname = selectedMember.MemberSurname,
                        MemberEmail   = selectedMember.Email,
                    });
                    System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SyncSlotAsync] {roleLabel} role upserted on server (MemberId={selectedMember.MemberId}, Email={selectedMember.Email})");
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine($"[AffiliateLeagueDetailViewModel.SyncSlotAsync] Role assignment failed for {roleLabel} {selectedMember.Email}: {ex.Message}");
                }
            }
        }
    }

    /// <summary>
    /// Returns the best available email for a selected member option or its stored ID.
    /// Looks up the SQLite member table when the MemberOption has no email (e.g. restored from DB on Load).
    /// </summary>
    private string? ResolveEmail(MemberOption? option, int? memberId)
    {
        // Returns the option's own email when it is not blank, with no storage lookup.
        if (option is not null && !string.IsNullOrWhiteSpace(option.Email))
            return option.Email;

        // With neither an email nor an id there is nothing to look up.
        if (!memberId.HasValue) return null;

        // Blocks on the async lookup and may run it twice. MemberEmail is preferred and Email is
        // used only when MemberEmail is null, so an empty MemberEmail is returned as is.
        return _sqliteAllCurrentSeasonMemberService.GetByMemberIdAsync(memberId.Value)
                   .GetAwaiter().GetResult()?.MemberEmail
               ?? _sqliteAllCurrentSeasonMemberService.GetByMemberIdAsync(memberId.Value)
                   .GetAwaiter().GetResult()?.Email;
    }

    /// <summary>
    /// Goes back without saving, so the stored league and the snapshot fields stay as they were.
    /// </summary>
    [RelayCommand]
    private async Task CancelAsync()
    {
        await Shell.Current.GoToAsync("..");
    }
}
#nullable restore
