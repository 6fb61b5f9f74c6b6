/*
 * Downloads server data into the local SQLite store, keeps the local schema current, and assigns
 * pending server-side roles. RunSyncRoutineAsync and RunHardSyncAsync share one interlocked guard.
 * Each first builds local tables and runs migrations without the server; once online it records a
 * sync attempt, clears the local entity-update journal, runs DoOnlineMandatoryRoutineAsync and
 * then one routine per role the user holds. Those routines call Sync* helpers that resolve a
 * download service, catch its exceptions and report failure only through the shared _subSyncFailed
 * flag, which decides whether the attempt is marked successful and which dialog appears. The
 * regular routine also gates on pending uploads, flushes the journal and checks whether the server
 * changed; the hard sync skips these checks and passes _isHardSync down to the team-member
 * downloads.
 */
using WelvaDor.Data.Constants;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using CalraNex.Helpers;
using CalraNex.Messages;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalraNex.Services
{
    /// <summary>
    /// Beyond the constructor arguments, collaborators are resolved from _serviceProvider at the
    /// moment a step needs them. A missing registration therefore surfaces inside that step, either
    /// as an exception from GetRequiredService or as a logged skip where GetService and a null
    /// check are used, not when the service is constructed. All run state lives in the guard and
    /// flag fields further down, so this type assumes only one run at a time, which the guard
    /// enforces.
    /// </summary>
    public class DataSyncDownService : IDataSyncDownService
    {
        // ── Core services ──────────────────────────────────────────────────

        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Show is called repeatedly during a run to replace the visible step text; Hide is called
        /// once by each public routine's finally block, or by HideLoading when no batch is running.
        /// </summary>
        private readonly ILoadingService _loadingService;
        /// <summary>
        /// Consulted once at the start of each public routine; the answer decides whether anything
        /// past the local table setup runs.
        /// </summary>
        private readonly IConnectivityService _connectivityService;

        // ── Database-lifecycle services ────────────────────────────────────

        private readonly ISqliteDropAndRecreateTableService            _sqliteDropRecreateService;
        /// <summary>
        /// Supplies the server's update rows; both routines take the row with the latest
        /// SqlServerDatabaseUpdatedDateTime as the version being downloaded.
        /// </summary>
        private readonly ISqlServerDatabaseUpdateService               _sqlServerDbUpdateService;
        /// <summary>
        /// Writes the attempt row before the downloads and marks it successful afterwards;
        /// IsRemoteUpdateNeededAsync reads the last successful row back to decide whether a regular
        /// sync is needed.
        /// </summary>
        private readonly ISqliteDatabaseUpdateService                  _sqliteDbUpdateService;
        /// <summary>
        /// Receives one audit row per sync attempt, tagged with the local member ID when it can be
        /// resolved from the user's email.
        /// </summary>
        private readonly ISqlServerLocalToRemoteDatabaseLoadService    _sqlServerLocalRemoteService;

        // ── Alert and sync-up services ─────────────────────────────────────

        private readonly IAlertService _alertService;
        /// <summary>
        /// Called only by RunSyncRoutineAsync, and only when GetPendingSyncUpCountAsync finds local
        /// changes and the user agrees to upload them first.
        /// </summary>
        private readonly IDataSyncUpService _dataSyncUpService;

        /// <summary>
        /// Only stores its arguments; no database, network or UI work happens until a public method
        /// is called.
        /// </summary>
        public DataSyncDownService(
            IServiceProvider serviceProvider,
            ILoadingService loadingService,
            IConnectivityService connectivityService,
            ISqliteDropAndRecreateTableService sqliteDropAndRecreateTableService,
            ISqlServerDatabaseUpdateService sqlServerDatabaseUpdateService,
            ISqliteDatabaseUpdateService sqliteDatabaseUpdateService,
            ISqlServerLocalToRemoteDatabaseLoadService sqlServerLocalToRemoteDatabaseLoadService,
            IDataSyncUpService dataSyncUpService,
            IAlertService alertService)
        {
            _serviceProvider                  = serviceProvider;
            _loadingService                   = loadingService;
            _connectivityService              = connectivityService;
            _sqliteDropRecreateService        = sqliteDropAndRecreateTableService;
            _sqlServerDbUpdateService         = sqlServerDatabaseUpdateService;
            _sqliteDbUpdateService            = sqliteDatabaseUpdateService;
            _sqlServerLocalRemoteService      = sqlServerLocalToRemoteDatabaseLoadService;
            _dataSyncUpService                = dataSyncUpService;
            _alertService                     = alertService;
        }

        // ── Reentrancy guard ────────────────────────────────────────────────
        private int _syncRunning;
        /// <summary>
        /// True from the moment either public routine wins the CompareExchange until that routine's
        /// finally block resets the field to 0. Every early return inside those try blocks passes
        /// through the finally, so the flag cannot stay set after a routine has returned.
        /// </summary>
        public bool IsSyncing => _syncRunning == 1;

        // Set to true during RunSyncRoutineAsync so the individual sync methods
        // don't call Hide() prematurely — the routine controls the overall loading state.
        private volatile bool _isBatchSyncing;

        // Set by a sync helper whose download failed, so the routine neither records the sync as
        // successful nor reports it complete; cleared when a routine starts its batch.
        private volatile bool _subSyncFailed;

        // Set to true when the user has confirmed a hard sync (full data reset).
        // Passed as isHardSync to detail-table sync services so CurrentSeasonMemberId
        // is used as the sole identity key instead of the team-scoped composite key.
        private volatile bool _isHardSync;

        /// <summary>
        /// Sync helpers call this after each download instead of Hide directly. During a batch it
        /// does nothing, so the step text stays up between helpers, and the routine's finally block
        /// hides the indicator once at the end.
        /// </summary>
        private void HideLoading()
        {
            if (!_isBatchSyncing)
                _loadingService.Hide();
        }

        /// <summary>
        /// Syncs pending affiliate admin roles for the logged-in user through ISqlServerAdminRoleSyncService.
        /// </summary>
        public async Task SyncPendingAffiliateAdminRolesAsync(string userEmail)
        {
            // A null, empty or whitespace email is skipped with a log entry rather than passed on,
            // so role assignment is never attempted without a user.
            if (string.IsNullOrWhiteSpace(userEmail))
            {
                FileLogger.Log("[SyncPendingRolesAsync] Skipped — userEmail is empty.");
                return;
            }

            // GetService returns null for an unregistered type instead of throwing, which makes
            // this step optional: without the service the method logs and returns normally, and
            // the calling routine continues.
            var syncSvc = _serviceProvider.GetService(typeof(ISqlServerAdminRoleSyncService))
                            as ISqlServerAdminRoleSyncService;
            if (syncSvc == null)
            {
                FileLogger.Log("[SyncPendingRolesAsync] ISqlServerAdminRoleSyncService not available.");
                return;
            }

            // Exceptions from the role service are not caught here; during a sync they reach the
            // routine's outer catch, which ends the run with the error dialog.
            await syncSvc.SyncPendingAffiliateAdminRolesAsync(userEmail).ConfigureAwait(false);
        }
        /// <summary>
        /// Assigns identity roles on the SQL Server side by opening its own SqlConnection with the
        /// configured connection string, bypassing the download services. It reads pending member
        /// roles for the user, finds the user's AspNetUsers row, then inserts each missing role and
        /// flags its source row as synced. Blank email, missing configuration, an empty connection
        /// string, no pending rows or no user row each end the call quietly with a log entry.
        /// </summary>
        public async Task SyncPendingMemberRolesAsync(string userEmail)
        {
            if (string.IsNullOrWhiteSpace(userEmail))
            {
                FileLogger.Log("[SyncPendingMemberRolesAsync] Skipped — userEmail is empty.");
                return;
            }

            // The configuration service is optional here; when it is not registered the method
            // logs and returns without touching the database.
            var config        = _serviceProvider.GetService(typeof(ISecureConfigurationService)) as ISecureConfigurationService;
            if (config == null)
            {
                FileLogger.Log("[SyncPendingMemberRolesAsync] ISecureConfigurationService not available.");
                return;
            }

            // A null or whitespace connection string stops the method before any SqlConnection is
            // created.
            var connectionStr = await config.GetConnectionStringAsync().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(connectionStr))
            {
                FileLogger.Log("[SyncPendingMemberRolesAsync] Connection string is empty.");
                return;
            }

            try
            {
                // await using disposes the connection and returns it to the pool when the try
                // block ends, including on the early returns below.
                await using var conn = new SqlConnection(connectionStr);
                await conn.OpenAsync().ConfigureAwait(false);

                // Step 1: fetch pending roles for this user.
                var pending = new List<(int id, string roleId)>();
                await using (var cmd = conn.CreateCommand())
                {
                    // Selects roles listed for this member that the user does not already hold.
                    // The NOT EXISTS subquery joins through AspNetUsers on NormalizedEmail against
                    // UPPER of the view's email, so a role already present in AspNetUserRoles is
                    // never returned again, whatever the view says.
                    cmd.CommandText = @"
                    SELECT mr.SqlServerMemberRoleId, mr.RoleId
                    FROM   vw_SqlServerMemberRoles mr
                    WHERE  mr.MemberEmail = @email
                      AND  NOT EXISTS (
                            SELECT 1 FROM AspNetUserRoles ur
                            INNER JOIN AspNetUsers u ON u.Id = ur.UserId
                            WHERE u.NormalizedEmail = UPPER(mr.MemberEmail)
                              AND ur.RoleId = mr.RoleId
                      )";
                    // The email is bound as a parameter; the view's MemberEmail is compared
                    // directly against it here, while the upper-cased form is used only for
                    // NormalizedEmail.
                    cmd.Parameters.AddWithValue("@email", userEmail);
                    await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);
                    while (await reader.ReadAsync().ConfigureAwait(false))
                        pending.Add((reader.GetInt32(0), reader.GetString(1)));
                }

                // With nothing pending the method returns before looking up the user, so a user
                // without an identity account causes no log noise on every sync.
                if (pending.Count == 0)
                {
                    FileLogger.Log($"[SyncPendingMemberRolesAsync] No pending roles for {userEmail}.");
                    return;
                }

                // Step 2: get the AspNetUsers.Id for this email.
                string? aspUserId = null;
                await using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT Id FROM AspNetUsers WHERE NormalizedEmail = @email";
                    cmd.Parameters.AddWithValue("@email", userEmail.ToUpperInvariant());
                    // ExecuteScalarAsync yields null when no row matches, and the as-cast leaves
                    // aspUserId null, which the check below turns into an early return.
                    aspUserId = await cmd.ExecuteScalarAsync().ConfigureAwait(false) as string;
                }

                if (string.IsNullOrWhiteSpace(aspUserId))
                {
                    FileLogger.Log($"[SyncPendingMemberRolesAsync] No AspNetUsers row found for {userEmail}.");
                    return;
                }

                // Step 3: assign each missing role and mark synced.
                foreach (var (pendingId, roleId) in pending)
                {
                    // The IF NOT EXISTS guard makes the insert a no-op when the pair already
                    // exists, so a retry after a partial failure does not hit a duplicate key on
                    // AspNetUserRoles.
                    await using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"
                        IF NOT EXISTS (SELECT 1 FROM AspNetUserRoles WHERE UserId = @u AND RoleId = @r)
                            INSERT INTO AspNetUserRoles (UserId, RoleId) VALUES (@u, @r)";
                        cmd.Parameters.AddWithValue("@u", aspUserId);
                        cmd.Parameters.AddWithValue("@r", roleId);
                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                    // Each role is flagged only after its insert has run. The statements are not
                    // wrapped in a transaction, so if the loop fails partway, roles already
                    // processed stay inserted and flagged.
                    await using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "UPDATE SqlServerMemberRoles SET IsSynced = 1 WHERE SqlServerMemberRoleId = @id";
                        cmd.Parameters.AddWithValue("@id", pendingId);
                        await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                    FileLogger.Log($"[SyncPendingMemberRolesAsync] Assigned RoleId={roleId} to UserId={aspUserId}.");
                }

                FileLogger.Log($"[SyncPendingMemberRolesAsync] Done — {pending.Count} role(s) synced for {userEmail}.");
            }
            catch (Exception ex)
            {
                // The exception is logged with its full text and then rethrown unchanged, so
                // callers still see the failure.
                FileLogger.Log($"[SyncPendingMemberRolesAsync] EXCEPTION: {ex.Message}\n{ex}");
                throw;
            }
        }

        /// <summary>
        /// Regular sync. Runs offline table setup, then, when the server is online, offers to
        /// upload pending local changes, flushes the entity-update journal, and asks the server
        /// whether its data changed since the last successful local sync. Only after the user
        /// confirms does it record the attempt, clear the journal, run the mandatory downloads and
        /// the role routines, and finally mark the attempt successful when no helper set
        /// _subSyncFailed. Any exception ends in one error dialog; the finally block always clears
        /// the batch flag, hides the loading indicator and releases the guard.
        /// </summary>
        public async Task RunSyncRoutineAsync(string userEmail, IReadOnlyList<string> userRoles)
        {

            // Pull calendar season ID from session before entering the guard.
            var sessionSvc = _serviceProvider.GetRequiredService<ICurrentSessionService>();
            // Read before the guard is taken, so an exception from GetRequiredService here cannot
            // leave _syncRunning set. A season ID of 0 or less is replaced by the literal
            // fallback; the value is read again after the mandatory downloads.
            int resolvedSeasonId = sessionSvc.CurrentCalendarSeasonId > 0
                ? sessionSvc.CurrentCalendarSeasonId
                : 3; // safe fallback

            // Prevent duplicate sync routines from running concurrently.
            if (Interlocked.CompareExchange(ref _syncRunning, 1, 0) != 0)
            {
                // CompareExchange writes 1 only when the field is 0 and returns the previous
                // value; a non-zero result means a regular or hard sync already holds the guard,
                // so this call returns without touching it.
                FileLogger.Log("[RunSyncRoutineAsync] Already running — skipping duplicate call.");
                return;
            }

            // A null role list is logged as empty; later role checks use null-conditional calls,
            // so null roles lead to the standard-member branch.
            FileLogger.Log($"[RunSyncRoutineAsync] Started — user={userEmail} roles={string.Join(",", userRoles ?? System.Array.Empty<string>())}");

            try
            {
            // This await has no ConfigureAwait(false); later awaits do, which is why every dialog
            // below is marshalled with MainThread.InvokeOnMainThreadAsync.
            bool isOnline = await _connectivityService.IsServerOnlineAsync();
            FileLogger.Log($"[RunSyncRoutineAsync] isOnline={isOnline}");

            // Always run local SQLite schema setup — these only read SQLite, no server needed.
            await DoOfflineSyncRoutineAsync().ConfigureAwait(false);

            // Returning here still runs the finally block, which releases the guard. No dialog is
            // shown, unlike the hard sync's offline branch.
            if (!isOnline)
            {
                FileLogger.Log("[RunSyncRoutineAsync] Server is offline. Skipping sync.");
                return;
            }

            // ── Check for unsynced local changes before running sync ────────
            int pendingCount = await GetPendingSyncUpCountAsync();
            // A count of 0 also results when GetPendingSyncUpCountAsync fails, because it catches
            // its own exceptions and returns 0, so the upload prompt is skipped in that case.
            if (pendingCount > 0)
            {
                FileLogger.Log($"[RunSyncRoutineAsync] {pendingCount} pending sync-up record(s) found — prompting user.");

                // The lambda assigns this captured local; because InvokeOnMainThreadAsync is
                // awaited, the value is final before the check below reads it.
                bool uploadNow = false;
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    uploadNow = await WinUIDialogHelper.ShowAlertAsync(
                        "Pending Uploads",
                        $"You have {pendingCount} local change(s) that have not been uploaded to the server yet.\n\n"
                        + "Upload now before downloading the latest data?\n\n"
                        + "Note: choosing 'Later' will prevent downloading the latest data.",
                        "Upload Now", "Later");
                });

                // Choosing Later ends the whole run: no journal flush, no download and no attempt
                // record, so local edits are never overwritten by server data while uploads are
                // pending.
                if (!uploadNow)
                {
                    FileLogger.Log("[RunSyncRoutineAsync] User chose 'Later' — aborting sync-up and sync-down.");
                    return;
                }

                // The upload returns a success flag instead of throwing; a false result stops the
                // run before any local table is replaced.
                bool syncUploadSuccess = await _dataSyncUpService.RunAffiliateAdminSyncUpAsync().ConfigureAwait(false);
                if (!syncUploadSuccess)
                {
                    FileLogger.Log("[RunSyncRoutineAsync] Sync-up failed — aborting sync down.");
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await WinUIDialogHelper.ShowAlertAsync(
                            "Upload Failed",
                            "Your local changes could not be uploaded to the server. Sync cancelled.",
                            "OK", null);
                    });
                    return;
                }

                FileLogger.Log("[RunSyncRoutineAsync] Sync-up completed — continuing with sync down.");
            }

            // Step 0: Process any pending SqliteEntityUpdate log entries before
            // replacing the local data — local changes must be flushed to SQL
            // Server before incoming data overwrites the local tables.
            {
                // Optional service resolved with GetService; if it is not registered the flush is
                // skipped and the journal is still cleared further down.
                var entityUpdateSyncService = _serviceProvider.GetService(typeof(IPendingEntitySyncService))
                    as IPendingEntitySyncService;
                if (entityUpdateSyncService != null)
                {
                    FileLogger.Log("[RunSyncRoutineAsync] Processing SqliteEntityUpdate log entries before sync-down.");
                    await entityUpdateSyncService.ProcessPendingUpdatesAsync().ConfigureAwait(false);
                    FileLogger.Log("[RunSyncRoutineAsync] SqliteEntityUpdate processing complete.");
                }
            }

            // The tuple carries both the decision and the latest server row; the row is reused
            // below to build the attempt record, so it is fetched only once per run.
            var (isRemoteUpdateNeeded, latestServerUpdate) = await IsRemoteUpdateNeededAsync();
            // A false result requires a local success row whose timestamp is not behind the
            // server's and not more than an hour ahead of it; see IsRemoteUpdateNeededAsync.
            if (!isRemoteUpdateNeeded)
            {
                FileLogger.Log("[RunSyncRoutineAsync] Remote database unchanged since last local sync — skipping.");
                return;
            }

            // Prompt the user — confirm they want to replace local data with the server data.
            bool confirmed = false;
            // Asked only after the update check, so a user whose data is current never sees this
            // prompt.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                confirmed = await WinUIDialogHelper.ShowAlertAsync(
                    "Sync Data",
                    "Would you like to sync your data with the server?",
                    "Sync Now", "Later");
            });

            if (!confirmed)
            {
                FileLogger.Log("[RunSyncRoutineAsync] User cancelled sync.");
                return;
            }

            // Record the sync attempt BEFORE replacing local data.
            SqliteDatabaseUpdate? syncRecord = null;
            // A null server row means either no update rows on the server or a failed check; then
            // neither the attempt row nor the audit row is written, and no success can be recorded
            // for this run.
            if (latestServerUpdate is not null)
            {
                syncRecord = new SqliteDatabaseUpdate
                {
                    SqlServerDatabaseUpdatedId       = latestServerUpdate.SqlServerDatabaseUpdatedId,
                    SqlServerDatabaseUpdatedDateTime = latestServerUpdate.SqlServerDatabaseUpdatedDateTime
                };
                // Written before any download, so a run that throws or has a failed helper leaves
                // this row without the success marking applied at step 5.
                await _sqliteDbUpdateService.AddSqliteDatabaseUpdateOnSqlServerAsync(syncRecord);
                FileLogger.Log($"[RunSyncRoutineAsync] Sync started — recording attempt for server ID {latestServerUpdate.SqlServerDatabaseUpdatedId}.");

                // Resolve MemberId by email for the per-member audit record.
                int? syncMemberId = null;
                if (!string.IsNullOrWhiteSpace(userEmail))
                {
                    // Resolves the local member row by email; the lookup reads the local table as
                    // it was before this run's member download.
                    var memberSvc = _serviceProvider.GetRequiredService<ISqliteCurrentSeasonMemberService>();
                    var m = await memberSvc.GetByEmailAsync(userEmail).ConfigureAwait(false);
                    syncMemberId = m?.MemberId;
                }

                // Insert the per-member load record.
                await _sqlServerLocalRemoteService.AddSqlServerLocalToRemoteDatabaseLoadAsync(
                    new SqlServerLocalToRemoteDatabaseLoad
                    {
                        SqlServerDatabaseUpdatedId         = latestServerUpdate.SqlServerDatabaseUpdatedId,
                        LocalRemoteDatabaseLoadSuccess     = true,
                        LocalRemoteDatabaseLoadDateTime    = DateTime.UtcNow,
                        RemoteDatabaseLoadDateTime         = latestServerUpdate.SqlServerDatabaseUpdatedDateTime,
                        MemberId                           = syncMemberId
                    }).ConfigureAwait(false);
                // The audit row is inserted before the downloads start, with the server's update
                // time and a MemberId that stays null for a blank email or an email with no local
                // member row.
                FileLogger.Log($"[RunSyncRoutineAsync] SqlServerLocalToRemoteDatabaseLoad record inserted for member {syncMemberId}.");
            }

            // Suppress per-call Hide() inside the sync methods — the routine owns the
            // loading state and will call Hide() only once at the very end.
            _isBatchSyncing = true;
            // Cleared once per run, after the checks and before the first helper, so a failure
            // flag left by an earlier run cannot suppress this run's success record.
            _subSyncFailed = false;

            // From here until the finally block, _isBatchSyncing is true, so helpers only replace
            // the loading text and never hide it.
            _loadingService.Show("Sync-down started — clearing local journal...");

            // Clear the SqliteEntityUpdate journal before the sync-down.
            // Those changes have been flushed to SQL Server in Step 0 above,
            // so the local log no longer needs them.
            {
                // Clearing happens after the Step 0 flush above and before any download, so no
                // journal entry survives into the newly loaded data.
                var entityUpdateService = _serviceProvider.GetService(typeof(ISqliteEntityUpdateService))
                    as ISqliteEntityUpdateService;
                if (entityUpdateService != null)
                {
                    await entityUpdateService.DeleteAllAsync().ConfigureAwait(false);
                    FileLogger.Log("[RunSyncRoutineAsync] SqliteEntityUpdate journal cleared before sync-down.");
                }
            }

            _loadingService.Show("Sync-down step 1 of 6 — syncing calendar seasons & admins...");
            // The 0 argument is not used for the downloads; DoOnlineMandatoryRoutineAsync resolves
            // its own season ID from the session after rebuilding the calendar seasons table.
            await DoOnlineMandatoryRoutineAsync(0, userRoles, userEmail);

            // Refresh the season ID from session now that DoOnlineMandatoryRoutineAsync
            // has synced SqliteCurrentSeasonMembers from the server.
            resolvedSeasonId = sessionSvc.CurrentCalendarSeasonId > 0
                ? sessionSvc.CurrentCalendarSeasonId
                : resolvedSeasonId;
            // If the session still has no positive season ID, the value chosen before the guard is
            // kept, so the role routines always receive a positive ID.
            FileLogger.Log($"[RunSyncRoutineAsync] CalendarSeasonId resolved to {resolvedSeasonId}.");


            // Only CalendarSeasonId is passed on from this object; the role routines receive the
            // resolved ID and nothing else from it.
            var currentCalendarSeason = new SqliteCalendarSeason
            {
                CalendarSeasonId = resolvedSeasonId,
                Name = "2026 Season"
            };


            _loadingService.Show("Sync-down step 2 of 6 — syncing leagues & member roles...");

            // Role names are compared case-insensitively, so "federationadmin" and
            // "FederationAdmin" both count. A user can match several flags, and each matching
            // routine runs in the fixed order below.
            var hasFederationAdmin = userRoles?.Contains(AuthenticationRole.FederationAdmin, StringComparer.OrdinalIgnoreCase) == true;
            var hasAffiliateAdmin  = userRoles?.Contains(AuthenticationRole.AffiliateAdmin, StringComparer.OrdinalIgnoreCase)  == true;
            // Either TechTable or TechTableAdmin selects the tech table routine, which is always
            // called with the TechTable role name.
            var hasTechTable       = userRoles?.Contains(AuthenticationRole.TechTable,       StringComparer.OrdinalIgnoreCase)  == true
                                  || userRoles?.Contains(AuthenticationRole.TechTableAdmin,  StringComparer.OrdinalIgnoreCase)  == true;
            var hasSuperUser       = userRoles?.Contains(AuthenticationRole.SuperUser,       StringComparer.OrdinalIgnoreCase)  == true;

            // Pending affiliate-admin role assignment runs for everyone except federation admins;
            // users with no role at all also take this branch.
            if (!hasFederationAdmin)
            {
                // Assign any roles created by the Affiliate Admin during this/a previous sync.
                _loadingService.Show("Sync-down step 3 of 6 — syncing pending affiliate admin roles...");
                await SyncPendingAffiliateAdminRolesAsync(userEmail).ConfigureAwait(false);
            }

            // ── 4) Dispatch role-specific routines ────────────────────────────
            // A user may hold multiple roles — each applicable role's routine runs independently.


            if (hasSuperUser)
            {
                _loadingService.Show("Sync-down step 4 of 6 — syncing super user data...");
                await RunSyncRoutineForSuperUserAsync(resolvedSeasonId).ConfigureAwait(false);
            }

            if (hasFederationAdmin)
            {

                _loadingService.Show("Sync-down step 4 of 6 — syncing federation admin data (see 4.1–4.7)...");
                // The association federation ID is the literal 1; the federation routine hands it
                // to the affiliate download as a one-element list.
                await RunSyncRoutineForFederationAdminAsync(currentCalendarSeason.CalendarSeasonId, 1, userEmail ?? string.Empty, AuthenticationRole.FederationAdmin).ConfigureAwait(false);
            }

            if (hasAffiliateAdmin)
            {
                _loadingService.Show("Sync-down step 4 of 6 — syncing affiliate admin data (see 4.1–4.5)...");
                // Official status is resolved from the local tables downloaded in step 1, so it
                // reflects this run's federation officials, members and admins.
                var officialStatus = await IsOfficialAsync(userEmail).ConfigureAwait(false);
                FileLogger.Log($"[RunSyncRoutineAsync] AffiliateAdmin isOfficial={officialStatus}");
                    await RunSyncRoutineForAffiliateAdminAsync(currentCalendarSeason.CalendarSeasonId, userEmail ?? string.Empty, AuthenticationRole.AffiliateAdmin, officialStatus).ConfigureAwait(false);

            }

            // Tech table runs after the admin routines, so tables that both reload end up with the
            // tech table's season-wide contents.
            if (hasTechTable)
            {
                _loadingService.Show("Sync-down step 4 of 6 — syncing tech table data (see 4.1–4.11)...");
                await RunSyncRoutineForTechTableAsync(currentCalendarSeason.CalendarSeasonId, userEmail, AuthenticationRole.TechTable).ConfigureAwait(false);
            }


            // Only a user with none of the four recognised roles reaches the member routine; that
            // user gets just the mandatory data from step 1.
            if (!hasSuperUser && !hasFederationAdmin && !hasAffiliateAdmin && !hasTechTable)
            {
                    _loadingService.Show("Sync-down step 4 of 6 — no role-specific data to sync (standard member)...");
                await RunSyncRoutineForMemberAsync(currentCalendarSeason.CalendarSeasonId).ConfigureAwait(false);
            }

            // ── 5) Mark sync as successful in the local DB ────────────────────
            _loadingService.Show("Sync-down step 5 of 6 — finalising sync record...");
            // syncRecord is null when the server returned no update row, and a failed download
            // leaves it unmarked. In either case no success is written, and the next
            // IsRemoteUpdateNeededAsync call still finds no local success record.
            if (syncRecord is not null && !_subSyncFailed)
            {
                // Marking success is what IsRemoteUpdateNeededAsync later reads; skipping it on a
                // failed helper means the next regular sync sees the server as ahead and downloads
                // again.
                await _sqliteDbUpdateService.UpdateSqliteDatabaseUpdateOnSqlServerAsync(syncRecord);
                FileLogger.Log("[RunSyncRoutineAsync] Sync record marked as successful.");
            }

            _loadingService.Show("Sync-down step 6 of 6 — complete!");
            // Signal all detail pages to reload their data.
            WeakReferenceMessenger.Default.Send(new SyncCompletedMessage());
            // The message is sent whether or not a helper failed, so listening pages reload
            // whatever data did arrive.
            FileLogger.Log("[RunSyncRoutineAsync] SyncCompletedMessage sent.");

            // The dialog text depends only on _subSyncFailed; a helper that logs a missing service
            // and returns without setting the flag still leads to the success dialog.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (_subSyncFailed)
                    await WinUIDialogHelper.ShowAlertAsync("Sync Failed", "Some data could not be downloaded from the server. Please sync again.", "OK");
                else
                    await WinUIDialogHelper.ShowAlertAsync("Sync Complete", "Your data has been successfully synced with the server.", "OK");
            });
            FileLogger.Log("[RunSyncRoutineAsync] Success dialog shown to user.");
            } // end try
            catch (Exception ex)
            {
                // Catches anything the helpers did not swallow, such as errors from the attempt
                // record, journal clearing, table setup or pending role assignment, and shows the
                // message to the user.
                FileLogger.Log($"[RunSyncRoutineAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await WinUIDialogHelper.ShowAlertAsync("Sync Failed", $"An error occurred during sync: {ex.Message}", "OK");
                });
            }
            finally
            {
                // Runs on every path, including the early returns for offline, Later, no update
                // and cancelled. Clearing _isBatchSyncing first lets later standalone helper calls
                // hide the indicator again.
                _isBatchSyncing = false;
                _loadingService.Hide();
                // Released last, after Hide, so a new run cannot start while this one is still
                // tidying the loading state.
                Interlocked.Exchange(ref _syncRunning, 0);
                FileLogger.Log("[RunSyncRoutineAsync] Completed — guard released.");
            }
        }

        /// <summary>
        /// Hard sync — clears the local journal and forces a full re-sync from
        /// the server even if the remote database has not changed since the last sync.
        /// </summary>
        public async Task RunHardSyncAsync(string userEmail, IReadOnlyList<string> userRoles)
        {
            // Shares _syncRunning with RunSyncRoutineAsync, so a hard sync and a regular sync can
            // never overlap.
            if (Interlocked.CompareExchange(ref _syncRunning, 1, 0) != 0)
            {
                FileLogger.Log("[RunHardSyncAsync] Already running — skipping duplicate call.");
                return;
            }

            // Unlike the regular routine, the session season is not read before the guard; it is
            // resolved only after the mandatory downloads.
            FileLogger.Log($"[RunHardSyncAsync] Started (hard sync) — user={userEmail} roles={string.Join(",", userRoles ?? System.Array.Empty<string>())}");

            try
            {
                // Differences from the regular routine: no pending-upload prompt, no journal flush
                // through IPendingEntitySyncService, no server-change check and no confirmation
                // dialog before local data is replaced.
                bool isOnline = await _connectivityService.IsServerOnlineAsync();
                FileLogger.Log($"[RunHardSyncAsync] isOnline={isOnline}");

                await DoOfflineSyncRoutineAsync().ConfigureAwait(false);

                // Offline ends the hard sync with a dialog, whereas the regular routine returns
                // silently; the finally block still releases the guard.
                if (!isOnline)
                {
                    FileLogger.Log("[RunHardSyncAsync] Server is offline — hard sync aborted.");
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await WinUIDialogHelper.ShowAlertAsync("Hard Sync", "Cannot sync — server is offline.", "OK");
                    });
                    return;
                }

                // Fetch the latest server update record (for logging only — don't gate on it).
                SqlServerDatabaseUpdate? latestServerUpdate = null;
                // A failure fetching server updates only logs a warning; the hard sync continues
                // with latestServerUpdate null, which means no attempt or audit row and no success
                // marking at step 5.
                try
                {
                    // The latest row is chosen by SqlServerDatabaseUpdatedDateTime, the same rule
                    // IsRemoteUpdateNeededAsync uses, so both routines record the same server
                    // version.
                    var serverUpdates = await _sqlServerDbUpdateService.GetSqlServerDatabaseUpdatesFromApiAsync();
                    latestServerUpdate = serverUpdates.OrderByDescending(x => x.SqlServerDatabaseUpdatedDateTime).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    FileLogger.Log($"[RunHardSyncAsync] Warning: could not fetch server updates: {ex.Message}");
                }

                // Record the sync attempt.
                SqliteDatabaseUpdate? syncRecord = null;
                if (latestServerUpdate is not null)
                {
                    syncRecord = new SqliteDatabaseUpdate
                    {
                        SqlServerDatabaseUpdatedId       = latestServerUpdate.SqlServerDatabaseUpdatedId,
                        SqlServerDatabaseUpdatedDateTime = latestServerUpdate.SqlServerDatabaseUpdatedDateTime
                    };
                    // Recorded even when the local success row already matches the server, so a
                    // hard sync always adds a new attempt.
                    await _sqliteDbUpdateService.AddSqliteDatabaseUpdateOnSqlServerAsync(syncRecord);
                    FileLogger.Log($"[RunHardSyncAsync] Recording attempt for server ID {latestServerUpdate.SqlServerDatabaseUpdatedId}.");

                    int? syncMemberId = null;
                    if (!string.IsNullOrWhiteSpace(userEmail))
                    {
                        var memberSvc = _serviceProvider.GetRequiredService<ISqliteCurrentSeasonMemberService>();
                        var m = await memberSvc.GetByEmailAsync(userEmail).ConfigureAwait(false);
                        syncMemberId = m?.MemberId;
                    }

                    await _sqlServerLocalRemoteService.AddSqlServerLocalToRemoteDatabaseLoadAsync(
                        new SqlServerLocalToRemoteDatabaseLoad
                        {
                            SqlServerDatabaseUpdatedId         = latestServerUpdate.SqlServerDatabaseUpdatedId,
                            LocalRemoteDatabaseLoadSuccess     = true,
                            LocalRemoteDatabaseLoadDateTime    = DateTime.UtcNow,
                            RemoteDatabaseLoadDateTime         = latestServerUpdate.SqlServerDatabaseUpdatedDateTime,
                            MemberId                           = syncMemberId
                        }).ConfigureAwait(false);
                    FileLogger.Log($"[RunHardSyncAsync] Sync load record inserted for member {syncMemberId}.");
                }

                // All three flags are set together before any download; _isHardSync is read by the
                // team-member helpers, which pass it to their download services.
                _isBatchSyncing = true;
                _subSyncFailed = false;
                _isHardSync     = true;


                _loadingService.Show("Hard sync started — clearing local journal...");

                // The journal is deleted without the ProcessPendingUpdatesAsync call the regular
                // routine makes first, so entries not yet sent to SQL Server are removed along
                // with the rest.
                var hardEntityUpdateService = _serviceProvider.GetService(typeof(ISqliteEntityUpdateService))
                    as ISqliteEntityUpdateService;
                if (hardEntityUpdateService != null)
                {
                    await hardEntityUpdateService.DeleteAllAsync().ConfigureAwait(false);
                    FileLogger.Log("[RunHardSyncAsync] SqliteEntityUpdate journal cleared before hard sync.");
                }

                _loadingService.Show("Hard sync step 1 of 6 — syncing calendar seasons & admins...");
                // Same mandatory step as the regular routine, but with _isHardSync already true,
                // so the season-wide team-member download below receives true.
                await DoOnlineMandatoryRoutineAsync(0, userRoles, userEmail);

                var sessionSvc  = _serviceProvider.GetRequiredService<ICurrentSessionService>();
                // A non-positive session season ID falls back to the same literal the regular
                // routine uses before its guard.
                int resolvedSeasonId = sessionSvc.CurrentCalendarSeasonId > 0
                    ? sessionSvc.CurrentCalendarSeasonId
                    : 3;
                FileLogger.Log($"[RunHardSyncAsync] CalendarSeasonId resolved to {resolvedSeasonId}.");

                var currentCalendarSeason = new SqliteCalendarSeason
                {
                    CalendarSeasonId = resolvedSeasonId,
                    Name             = "2026 Season"
                };

                _loadingService.Show("Hard sync step 2 of 6 — syncing leagues & member roles...");

                // Role detection and dispatch order match the regular routine exactly; only the
                // loading text and the hard-sync flag differ.
                var hasFederationAdmin = userRoles?.Contains(AuthenticationRole.FederationAdmin, StringComparer.OrdinalIgnoreCase) == true;
                var hasAffiliateAdmin  = userRoles?.Contains(AuthenticationRole.AffiliateAdmin,  StringComparer.OrdinalIgnoreCase) == true;
                var hasTechTable       = userRoles?.Contains(AuthenticationRole.TechTable,       StringComparer.OrdinalIgnoreCase) == true
                                      || userRoles?.Contains(AuthenticationRole.TechTableAdmin,  StringComparer.OrdinalIgnoreCase) == true;
                var hasSuperUser       = userRoles?.Contains(AuthenticationRole.SuperUser,       StringComparer.OrdinalIgnoreCase) == true;

                if (!hasFederationAdmin)
                {
                    _loadingService.Show("Hard sync step 3 of 6 — syncing pending affiliate admin roles...");
                    await SyncPendingAffiliateAdminRolesAsync(userEmail).ConfigureAwait(false);
                }

                if (hasSuperUser)
                {
                    _loadingService.Show("Hard sync step 4 of 6 — syncing super user data...");
                    await RunSyncRoutineForSuperUserAsync(currentCalendarSeason.CalendarSeasonId).ConfigureAwait(false);
                }

                if (hasFederationAdmin)
                {
                    _loadingService.Show("Hard sync step 4 of 6 — syncing federation admin data (see 4.1–4.7)...");
                    await RunSyncRoutineForFederationAdminAsync(currentCalendarSeason.CalendarSeasonId, 1, userEmail ?? string.Empty, AuthenticationRole.FederationAdmin).ConfigureAwait(false);
                }

                if (hasAffiliateAdmin)
                {
                    _loadingService.Show("Hard sync step 4 of 6 — syncing affiliate admin data (see 4.1–4.5)...");
                    var officialStatus = await IsOfficialAsync(userEmail).ConfigureAwait(false);
                    FileLogger.Log($"[RunHardSyncAsync] AffiliateAdmin isOfficial={officialStatus}");
                    await RunSyncRoutineForAffiliateAdminAsync(currentCalendarSeason.CalendarSeasonId, userEmail ?? string.Empty, AuthenticationRole.AffiliateAdmin, officialStatus).ConfigureAwait(false);
                }

                if (hasTechTable)
                {
                    _loadingService.Show("Hard sync step 4 of 6 — syncing tech table data (see 4.1–4.11)...");
                    await RunSyncRoutineForTechTableAsync(currentCalendarSeason.CalendarSeasonId, userEmail, AuthenticationRole.TechTable).ConfigureAwait(false);
                }

                if (!hasSuperUser && !hasFederationAdmin && !hasAffiliateAdmin && !hasTechTable)
                {
                    _loadingService.Show("Hard sync step 4 of 6 — no role-specific data to sync (standard member)...");
                    await RunSyncRoutineForMemberAsync(currentCalendarSeason.CalendarSeasonId).ConfigureAwait(false);
                }

                _loadingService.Show("Hard sync step 5 of 6 — finalising sync record...");
                // Same rule as the regular routine: success is recorded only when a server row was
                // fetched and no helper set _subSyncFailed.
                if (syncRecord is not null && !_subSyncFailed)
                {
                    await _sqliteDbUpdateService.UpdateSqliteDatabaseUpdateOnSqlServerAsync(syncRecord);
                    FileLogger.Log("[RunHardSyncAsync] Sync record marked as successful.");
                }

                _loadingService.Show("Hard sync step 6 of 6 — complete!");
                // Cleared before the message and dialog; the finally block clears it again for the
                // paths that never reach this line.
                _isHardSync = false;
                WeakReferenceMessenger.Default.Send(new SyncCompletedMessage());
                FileLogger.Log("[RunHardSyncAsync] SyncCompletedMessage sent.");

                // _subSyncFailed is still readable here because it is reset only when a routine
                // starts its batch, not in the finally block.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    if (_subSyncFailed)
                        await WinUIDialogHelper.ShowAlertAsync("Hard Sync Failed", "Some data could not be downloaded from the server. Please sync again.", "OK");
                    else
                        await WinUIDialogHelper.ShowAlertAsync("Hard Sync Complete", "Your data has been fully re-synced from the server.", "OK");
                });
                FileLogger.Log("[RunHardSyncAsync] Success dialog shown.");
            }
            catch (Exception ex)
            {
                // Any uncaught exception from setup, recording, journal clearing or the role
                // routines ends here with a single dialog; downloads already completed are not
                // rolled back.
                FileLogger.Log($"[RunHardSyncAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await WinUIDialogHelper.ShowAlertAsync("Hard Sync Failed", $"An error occurred: {ex.Message}", "OK");
                });
            }
            finally
            {
                // Resets all run flags so a later regular sync starts with _isHardSync false, even
                // when this run threw before reaching the explicit reset.
                _isBatchSyncing = false;
                _isHardSync     = false;
                _loadingService.Hide();
                Interlocked.Exchange(ref _syncRunning, 0);
                FileLogger.Log("[RunHardSyncAsync] Completed — guard released.");
            }
        }

        /// <summary>
        /// Returns true, together with the latest server row, when a download is needed: no server
        /// rows, no local success row, a local time more than an hour ahead of the server, a server
        /// time later than the local one, or any exception. Only a local time equal to the
        /// server's, or ahead of it by at most an hour, returns false.
        /// </summary>
        private async Task<(bool isUpdateNeeded, SqlServerDatabaseUpdate? latestServerUpdate)> IsRemoteUpdateNeededAsync()
        {
            try
            {
                var serverUpdates = await _sqlServerDbUpdateService.GetSqlServerDatabaseUpdatesFromApiAsync();
                // An empty server list gives null here, and the method then answers true with no
                // row, so the caller downloads but writes no attempt or success record.
                var latest = serverUpdates.OrderByDescending(x => x.SqlServerDatabaseUpdatedDateTime).FirstOrDefault();
                if (latest is null)
                    return (true, null);

                // Reads the last local row marked successful, so attempts written at the start of
                // failed runs do not count.
                var localLast = await _sqliteDbUpdateService.GetSqliteLastSuccessfullDatabaseUpdateAsync();
                if (localLast is null)
                    return (true, latest);

                // Normalise to UTC so the comparison is immune to DateTimeKind mismatches
                // (Unspecified from old data vs Utc from new SQL Server map).
                var serverUtc = DateTime.SpecifyKind(latest.SqlServerDatabaseUpdatedDateTime, DateTimeKind.Utc);
                // SpecifyKind relabels both values as UTC without shifting them, so a stored
                // Unspecified value and a Utc value with the same clock reading compare as equal.
                var localUtc  = DateTime.SpecifyKind(localLast.SqlServerDatabaseUpdatedDateTime, DateTimeKind.Utc);

                // The round-trip "O" format logs both values with their kind, which shows exactly
                // what was compared.
                FileLogger.Log($"[IsRemoteUpdateNeededAsync] Server: {serverUtc:O}, Local: {localUtc:O}");

                // If the local timestamp is AHEAD of the server by more than 1 hour it is
                // almost certainly a future-dated record written by a device with a clock
                // offset far in the future (e.g. broken Android emulator clock).
                // Treat this as corrupted local data and force a fresh sync.
                if (localUtc > serverUtc && (localUtc - serverUtc) > TimeSpan.FromHours(1))
                {
                    // Example: server 10:00, local 12:30 gives 2.5 hours ahead, more than the
                    // one-hour limit, so a sync is forced; local 10:30 is only 0.5 hours ahead and
                    // falls through to the checks below.
                    FileLogger.Log($"[IsRemoteUpdateNeededAsync] Local timestamp is suspiciously ahead of server by {(localUtc - serverUtc).TotalHours:F1}h — treating as corrupted, forcing sync.");
                    return (true, latest);
                }

                // Local is behind the server → sync needed.
                if (serverUtc > localUtc)
                    return (true, latest);

                // Reached when the times are equal or the local one is ahead by at most an hour,
                // e.g. server 10:00 and local 10:30.
                return (false, latest);
            }
            catch (Exception ex)
            {
                // Any failure, including an unreachable API, answers true with no row, so the user
                // is still offered a sync, but that sync cannot be recorded as successful.
                FileLogger.Log($"[IsRemoteUpdateNeededAsync] Error checking update state: {ex.Message}");
                return (true, null);
            }
        }

        private async Task<Task> RunSyncRoutineForSuperUserAsync(int calendarSeasonId)
        {
            FileLogger.Log($"[RunSyncRoutineForSuperUserAsync] Skipped — not yet implemented.");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Season-wide path: affiliates for the one given federation, then all affiliate admins,
        /// leagues and league members for the season. Affiliates are loaded before leagues and
        /// league members, mirroring the affiliate admin routine.
        /// </summary>
        private async Task RunSyncRoutineForFederationAdminAsync(int calendarSeasonId, int associationFederationId, string userEmail, string userRole)
        {
            _loadingService.Show("Sync-down step 4.2 of 6 — syncing association federation affiliates...");
            // The single federation ID is wrapped in an array because the affiliate download takes
            // a list of IDs.
            await SyncAssociationFederationAffiliatesAsync(calendarSeasonId, new[] { associationFederationId }).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.3 of 6 — syncing affiliate admins...");
            // This overload downloads admins by season only, replacing the email-scoped admin rows
            // loaded in the mandatory step.
            await SyncAffiliateAdminsAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.4 of 6 — syncing affiliate leagues...");
            await SyncAffiliateLeaguesAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.5 of 6 — syncing affiliate league members...");
            await SyncAffiliateLeagueMembersByCalendarSeasonIdAsync(calendarSeasonId).ConfigureAwait(false);
        }

        /// <summary>
        /// Affiliate-scoped path. Reads the admin's affiliate IDs from the local admin table loaded
        /// in DoOnlineMandatoryRoutineAsync, then limits members, affiliates, leagues and league
        /// members to those affiliates. A blank email or an empty affiliate list skips everything
        /// without setting _subSyncFailed, so the run can still end as a success.
        /// </summary>
        private async Task RunSyncRoutineForAffiliateAdminAsync(int calendarSeasonId, string userEmail, string userRole, bool isOfficial)
        {
            if (string.IsNullOrWhiteSpace(userEmail))
            {
                FileLogger.Log("[RunSyncRoutineForAffiliateAdminAsync] Skipped — userEmail is null or empty.");
                return;
            }

            // Resolve admin affiliates once — shared by downstream syncs
            var adminAffSvc = _serviceProvider.GetRequiredService<ISqliteAffiliateAdminService>();
            // Depends on SyncAffiliateAdminsAsync(season, email) having run in the mandatory step;
            // if that download failed or found nothing, this list is empty and the routine stops
            // below.
            var adminAffiliates = await adminAffSvc.GetSqliteAdminAffiliatesByUserAsync(userEmail).ConfigureAwait(false);

            var adminAffiliateIds = adminAffiliates
                .Select(x => x.AssociationFederationAffiliateId)
                .ToList();

            // Returning here leaves the tables loaded in the mandatory step untouched for this
            // user.
            if (!adminAffiliateIds.Any())
            {
                FileLogger.Log($"[RunSyncRoutineForAffiliateAdminAsync] No affiliate IDs found for '{userEmail}' — skipping downstream syncs.");
                return;
            }

            FileLogger.Log($"[RunSyncRoutineForAffiliateAdminAsync] Found {adminAffiliateIds.Count} affiliate ID(s).");

            // Current season members — affiliate admin syncs affiliate-scoped members
            _loadingService.Show("Sync-down step 4.2 of 6 — syncing current season members (affiliate-scoped)...");
            // Members are loaded first and scoped to the admin's affiliates, so member lookups
            // made by later steps see only those affiliates' members.
            await SyncCurrentSeasonMembersByAffiliateAdminsAsync(adminAffiliateIds, calendarSeasonId).ConfigureAwait(false);


            // Association federation affiliates (needed to resolve leagues to federations)
            _loadingService.Show("Sync-down step 4.3 of 6 — syncing association federation affiliates...");
            // The same IDs are used as affiliate IDs here, while the federation routine passes a
            // federation ID to this helper.
            await SyncAssociationFederationAffiliatesAsync(calendarSeasonId, adminAffiliateIds).ConfigureAwait(false);

            FileLogger.Log($"[RunSyncRoutineForAffiliateAdminAsync] isOfficial={isOfficial} — syncing affiliate-scoped leagues and members.");

            _loadingService.Show("Sync-down step 4.4 of 6 — syncing affiliate leagues (affiliate-scoped)...");
            // Leagues are restricted to the admin's affiliates; the league members that follow are
            // scoped by the same IDs.
            await SyncAffiliateLeaguesByAdminAsync(calendarSeasonId, adminAffiliateIds).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.5 of 6 — syncing affiliate league members (affiliate-scoped)...");
            // Receives _isHardSync through the helper, so a hard sync changes how these
            // team-member rows are matched.
            await SyncAffiliateLeagueMembersByAdminAsync(adminAffiliateIds, calendarSeasonId).ConfigureAwait(false);
        }



        /// <summary>
        /// Checks whether the logged-in member is an official of the federation.
        /// Resolution order:
        /// 1. Direct email match against SqliteFederationOfficials
        /// 2. FederationMemberV1Id of the member's SqliteCurrentSeasonMember row — decisive when present
        /// 3. AffiliateMemberV1Id or MemberId of the member's SqliteAffiliateAdmins row
        /// 4. Bridge: the SqliteCurrentSeasonMember whose AffiliateMemberV1Id matches the admin's,
        ///    compared by its FederationMemberV1Id
        /// </summary>
        private async Task<bool> IsOfficialAsync(string userEmail)
        {
            // All checks below read local SQLite tables, so the answer depends on the federation
            // officials, members and admins downloaded earlier in the same run.
            var officialSvc = _serviceProvider.GetRequiredService<ISqliteFederationOfficialService>();
            var officials = await officialSvc.GetSqliteFederationOfficialsAsync().ConfigureAwait(false);

            // No officials at all, or a null result, means nobody can be an official, and the
            // method returns false before any other lookup.
            if (officials?.Any() != true) return false;

            // Step 1: direct email match
            if (officials.Any(o => string.Equals(o.MemberEmail, userEmail, StringComparison.OrdinalIgnoreCase)))
                return true;

            // If no email in userEmail, we can't check further
            if (string.IsNullOrWhiteSpace(userEmail)) return false;

            try
            {
                var memberSvc = _serviceProvider.GetRequiredService<ISqliteCurrentSeasonMemberService>();
                // Only reached with a non-blank email; a missing member row leaves member null, so
                // step 2 is skipped and step 3 is tried.
                var member = await memberSvc.GetByEmailAsync(userEmail).ConfigureAwait(false);

                // Step 2: direct FederationMemberV1Id match
                int? fedMemberId = member?.FederationMemberV1Id;
                // When the member has a FederationMemberV1Id, that comparison is final: a miss
                // returns false here and steps 3 and 4 never run.
                if (fedMemberId.HasValue)
                    return officials.Any(o => o.FederationMemberV1Id == fedMemberId.Value);

                // Step 3: resolve member IDs from SqliteAffiliateAdmins
                var adminSvc = _serviceProvider.GetRequiredService<ISqliteAffiliateAdminService>();
                var admins = await adminSvc.GetSqliteAdminAffiliatesByUserAsync(userEmail).ConfigureAwait(false);
                // Only the first admin row is used; an admin for several affiliates is judged by
                // whichever row the service returns first.
                var admin = admins.FirstOrDefault();

                if (admin != null)
                {
                    // Try AffiliateMemberV1Id and MemberId against officials
                    if (officials.Any(o => o.FederationMemberV1Id == admin.AffiliateMemberV1Id ||
                                           o.FederationMemberV1Id == admin.MemberId))
                        return true;

                    // Step 4: bridge via the current season member with the admin's AffiliateMemberV1Id
                    var allMembers = await memberSvc.GetSqliteCurrentSeasonMembersAsync().ConfigureAwait(false);
                    // GetValueOrDefault turns a member's null AffiliateMemberV1Id into 0 before
                    // the comparison, so members without that ID match only when the admin's value
                    // is 0.
                    var bridgedMember = allMembers.FirstOrDefault(m =>
                        m.AffiliateMemberV1Id.GetValueOrDefault() == admin.AffiliateMemberV1Id);
                    // The pattern match succeeds only when a bridged member exists and has a
                    // non-null FederationMemberV1Id; otherwise the method falls through to false.
                    if (bridgedMember?.FederationMemberV1Id is int bridged)
                        return officials.Any(o => o.FederationMemberV1Id == bridged);
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any lookup failure is logged and treated as not official, so the sync continues
                // rather than failing.
                FileLogger.Log($"[IsOfficialAsync] Error checking official status: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Writes a line to the console and returns an already completed task; a standard member's
        /// data is whatever DoOnlineMandatoryRoutineAsync loaded.
        /// </summary>
        private Task RunSyncRoutineForMemberAsync(int calendarSeasonId)
        {
            Console.WriteLine($"[RunSyncRoutineForMemberAsync] Member sync complete for season {calendarSeasonId}.");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Season-wide path for tech table users: feature flags, all active members, affiliates for
        /// one federation, all leagues and league members, federation officials, then the five
        /// fixture event tables for the season. Every step runs even when an earlier one failed,
        /// because each helper catches its own exceptions and only sets _subSyncFailed.
        /// </summary>
        private async Task RunSyncRoutineForTechTableAsync(int calendarSeasonId, string userEmail, string userRole)
        {
            FileLogger.Log($"[RunSyncRoutineForTechTableAsync] Syncing all members for TechTable official.");

            // The scorecard reads its feature flags (the chakka stopwatch) from SQLite.
            _loadingService.Show("Sync-down step 4.1 of 6 — syncing feature flags...");
            await SyncFeatureflagsAsync().ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.2 of 6 — populating all current season members cache...");
            // Reloads the full active member list already loaded in the mandatory step, so this
            // routine does not depend on what an earlier role routine left in that table.
            await SyncAllActiveCurrentSeasonMembersAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.3 of 6 — syncing association federation affiliates...");
            // The federation ID is the literal 1, wrapped as a one-element list, as in the
            // federation admin call.
            await SyncAssociationFederationAffiliatesAsync(calendarSeasonId, new[] { 1 }).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.4 of 6 — syncing affiliate leagues...");
            await SyncAffiliateLeaguesAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.5 of 6 — syncing affiliate league members...");
            await SyncAffiliateLeagueMembersByCalendarSeasonIdAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.6 of 6 — syncing federation officials...");
            // Uses the same federation officials download as the mandatory step, so the table is
            // rebuilt a second time in this run.
            await SyncTechTableAdminOfficialsAsync().ConfigureAwait(false);

            // Sync all fixture event tables for TechTable officials
            _loadingService.Show("Sync-down step 4.7 of 6 — syncing fixture goal events...");
            // Event tables are loaded after members, leagues and officials, so every event
            // download runs once the member and league tables have been reloaded.
            await SyncFixtureGoalEventsAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.8 of 6 — syncing fixture penalty events...");
            await SyncFixturePenaltyEventsAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.9 of 6 — syncing fixture penalty corner events...");
            await SyncFixturePenaltyCornerEventsAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.10 of 6 — syncing fixture penalty stroke events...");
            await SyncFixturePenaltyStrokeEventsAsync(calendarSeasonId).ConfigureAwait(false);

            _loadingService.Show("Sync-down step 4.11 of 6 — syncing fixture card events...");
            await SyncFixtureCardEventsAsync(calendarSeasonId).ConfigureAwait(false);
        }

        /// <summary>
        /// Data every user needs, in a fixed order. Calendar seasons first, then the session is
        /// loaded and its season ID chosen, then the user's affiliate admins, identity users, goal
        /// types and venues, then members, OTPs, roles, leagues, officials, fixtures, fixture
        /// members, card offences and standings for that season. The session ID is read after the
        /// seasons download, and the admins are loaded before anything that reads them.
        /// </summary>
        private async Task DoOnlineMandatoryRoutineAsync(int calendarSeasonId, IReadOnlyList<string> userRoles, string userEmail)
        {
            FileLogger.Log("[DoOnlineMandatoryRoutineAsync] Started.");
            // A failure here only sets _subSyncFailed; the session is still loaded below from
            // whatever the seasons table holds.
            await SyncCalendarSeasonsAsync().ConfigureAwait(false);

            // Resolve the current season ID from the session (authoritative source)
            var sessionSvc = _serviceProvider.GetRequiredService<ICurrentSessionService>();
            // LoadAsync runs after the seasons download so the ID read below comes from the
            // freshly loaded session; the routines read the same session service again afterwards.
            await sessionSvc.LoadAsync().ConfigureAwait(false);
            FileLogger.Log($"[DoOnlineMandatoryRoutineAsync] Session loaded — CurrentCalendarSeasonId={sessionSvc.CurrentCalendarSeasonId}.");
            // A non-positive session ID falls back to the same literal used by both public
            // routines.
            int effectiveSeasonId = sessionSvc.CurrentCalendarSeasonId > 0
                ? sessionSvc.CurrentCalendarSeasonId
                : 3;
            FileLogger.Log($"[DoOnlineMandatoryRoutineAsync] Resolved season ID for affiliate-admin sync: {effectiveSeasonId}.");

            // Sync affiliate admins for the authenticated user BEFORE members,
            // so the current season member sync can filter by the admin's affiliate IDs.
            if (!string.IsNullOrWhiteSpace(userEmail))
                await SyncAffiliateAdminsAsync(effectiveSeasonId, userEmail);

            // Each of the following helpers catches its own exceptions, so a failure in one never
            // stops the rest of this list.
            await SyncAspNetUsersAsync().ConfigureAwait(false);
            await SyncGoalTypesAsync().ConfigureAwait(false);

            // Fixture infrastructure: active venues must be synced for federation fixtures
            await SyncActiveFederationVenuesAsync().ConfigureAwait(false);

            // Sync current season members FIRST — this establishes CurrentSeasonMemberId locally
            await SyncAllActiveCurrentSeasonMembersAsync(effectiveSeasonId).ConfigureAwait(false);
            // Called right after the all-active member download; both helpers resolve the same
            // member service.
            await SyncCurrentSeasonMembersAsync(effectiveSeasonId).ConfigureAwait(false);

            // Look up the member in the locally synced member data
            if (!string.IsNullOrWhiteSpace(userEmail))
            {
                try
                {
                    var currentMemberSvc = _serviceProvider.GetRequiredService<ISqliteCurrentSeasonMemberService>();
                    await currentMemberSvc.GetByEmailAsync(userEmail).ConfigureAwait(false);
                }
                catch (Exception memberEx)
                {
                    FileLogger.Log($"[DoOnlineMandatoryRoutineAsync] Could not resolve memberId for OTP sync: {memberEx.Message}");
                }
            }
            // OTP rows are loaded after the member downloads above.
            await SyncMemberOtpAsync().ConfigureAwait(false);
            await SyncMemberRolesAsync().ConfigureAwait(false);
            await SyncLeaguesAsync().ConfigureAwait(false);
            await SyncFederationOfficialsAsync().ConfigureAwait(false);
            // The federation ID for fixtures is the literal 1; the season is the session-resolved
            // ID.
            await SyncFederationFixturesAsync(1, effectiveSeasonId).ConfigureAwait(false);
            await SyncFixtureMembersAsync(effectiveSeasonId).ConfigureAwait(false);
            await SyncCardOffencesAsync().ConfigureAwait(false);
            // Standings are the last mandatory download; when this method returns, the role
            // routines start.
            await SyncLeagueStandingsAsync(effectiveSeasonId).ConfigureAwait(false);
            FileLogger.Log("[DoOnlineMandatoryRoutineAsync] Completed.");
        }

        /// <summary>
        /// Each Sync* helper below follows the same shape: resolve one download service, call it,
        /// and on any exception set _subSyncFailed and log, never rethrow. GetRequiredService
        /// throws for a missing registration, so that case is also reported through the flag.
        /// </summary>
        private async Task SyncFederationOfficialsAsync()
        {
            try
            {
                var svc = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FederationOfficialService>();
                await svc.RecreateAndLoadSqliteFederationOfficialsAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFederationOfficialsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Same download as SyncFederationOfficialsAsync, kept as its own method so log lines show
        /// which routine ran it.
        /// </summary>
        private async Task SyncTechTableAdminOfficialsAsync()
        {
            try
            {
                // TechTable officials need the same federation officials sync
                var svc = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FederationOfficialService>();
                await svc.RecreateAndLoadSqliteFederationOfficialsAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncTechTableAdminOfficialsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// The ID list is handed to the service unchanged; callers pass either a single federation
        /// ID or the admin's affiliate IDs.
        /// </summary>
        private async Task SyncAssociationFederationAffiliatesAsync(int calendarSeasonId, IEnumerable<int> associationFederationIds)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncAssociationFederationAffiliatesAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AssociationFederationAffiliateService>();
                Console.WriteLine("ISyncSqliteFromSql_AssociationFederationAffiliateService resolved successfully.");
                await service.RecreateAndLoadSqliteAssociationFederationAffiliatesAsync(associationFederationIds).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncAssociationFederationAffiliatesAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Parameters are passed straight to the service; federationId comes from the mandatory
        /// routine's literal.
        /// </summary>
        private async Task SyncFederationFixturesAsync(int federationId, int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFederationFixturesAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FederationFixtureService>();
                Console.WriteLine("ISyncSqliteFromSql_FederationFixtureService resolved successfully.");
                await service.RecreateAndLoadSqliteFederationFixturesAsync(federationId, calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFederationFixturesAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncFixtureMembersAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFixtureMembersAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FixtureMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_FixtureMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteFixtureMembersByCalendarSeasonIdAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFixtureMembersAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Takes no season: goal types are downloaded in full on every run.
        /// </summary>
        private async Task SyncGoalTypesAsync()
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncGoalTypesAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_GoalTypeService>();
                Console.WriteLine("ISyncSqliteFromSql_GoalTypeService resolved successfully.");
                await service.RecreateAndLoadSqliteGoalTypesAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncGoalTypesAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncCardOffencesAsync()
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncCardOffencesAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_CardOffenceService>();
                Console.WriteLine("ISyncSqliteFromSql_CardOffenceService resolved successfully.");
                await service.RecreateAndLoadSqliteCardOffencesAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncCardOffencesAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Called only from the tech table routine, before the members, leagues and event tables
        /// are reloaded.
        /// </summary>
        private async Task SyncFeatureflagsAsync()
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFeatureflagsAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FeatureflagService>();
                Console.WriteLine("ISyncSqliteFromSql_FeatureflagService resolved successfully.");
                await service.RecreateAndLoadSqliteFeatureflagsAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFeatureflagsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// The five fixture event helpers differ only in the service they resolve; each reloads one
        /// event table for the given season.
        /// </summary>
        private async Task SyncFixtureGoalEventsAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFixtureGoalEventsAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FixtureGoalEventService>();
                Console.WriteLine("ISyncSqliteFromSql_FixtureGoalEventService resolved successfully.");
                await service.RecreateAndLoadSqliteFixtureGoalEventsByCalendarSeasonIdAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFixtureGoalEventsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncFixturePenaltyEventsAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFixturePenaltyEventsAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FixturePenaltyEventService>();
                Console.WriteLine("ISyncSqliteFromSql_FixturePenaltyEventService resolved successfully.");
                await service.RecreateAndLoadSqliteFixturePenaltyEventsByCalendarSeasonIdAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFixturePenaltyEventsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncFixtureCardEventsAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFixtureCardEventsAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FixtureCardEventService>();
                Console.WriteLine("ISyncSqliteFromSql_FixtureCardEventService resolved successfully.");
                await service.RecreateAndLoadSqliteFixtureCardEventsByCalendarSeasonIdAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFixtureCardEventsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncFixturePenaltyCornerEventsAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFixturePenaltyCornerEventsAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FixturePenaltyCornerEventService>();
                Console.WriteLine("ISyncSqliteFromSql_FixturePenaltyCornerEventService resolved successfully.");
                await service.RecreateAndLoadSqliteFixturePenaltyCornerEventsByCalendarSeasonIdAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFixturePenaltyCornerEventsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncFixturePenaltyStrokeEventsAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFixturePenaltyStrokeEventsAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FixturePenaltyStrokeEventService>();
                Console.WriteLine("ISyncSqliteFromSql_FixturePenaltyStrokeEventService resolved successfully.");
                await service.RecreateAndLoadSqliteFixturePenaltyStrokeEventsByCalendarSeasonIdAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncFixturePenaltyStrokeEventsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Venues are downloaded without a season filter, before members and fixtures in the
        /// mandatory step.
        /// </summary>
        private async Task SyncActiveFederationVenuesAsync()
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncFederationVenuesAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_FederationVenueService>();
                Console.WriteLine("ISyncSqliteFromSql_ActiveFederationVenueService resolved successfully.");
                await service.RecreateAndLoadSqliteFederationVenuesAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncActiveFederationVenuesAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Scopes the member download to the given affiliates and season; its error log uses the
        /// same label as SyncCurrentSeasonMembersAsync.
        /// </summary>
        private async Task SyncCurrentSeasonMembersByAffiliateAdminsAsync(IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_CurrentSeasonMemberService...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_CurrentSeasonMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_CurrentSeasonMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteCurrentSeasonMemberByAffiliateAdminsAsync(associationFederationAffiliateIds, calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncCurrentSeasonMembersAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncCurrentSeasonMembersAsync(int calendarSeasonId, string userEmail, string userRole)
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_CurrentSeasonMemberService...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_CurrentSeasonMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_CurrentSeasonMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteCurrentSeasonMembersAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncCurrentSeasonMembersAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }
        /// <summary>
        /// The season argument is not passed on; the service is called with no parameters.
        /// </summary>
        private async Task SyncCurrentSeasonMembersAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_CurrentSeasonMemberService...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_CurrentSeasonMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_CurrentSeasonMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteCurrentSeasonMembersAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncCurrentSeasonMembersAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }
         /// <summary>
         /// Calls the service's all-members reload; the season argument is not passed on.
         /// </summary>
         private async Task SyncAllActiveCurrentSeasonMembersAsync( int calendarSeasonId )
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_CurrentSeasonMemberService...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_CurrentSeasonMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_CurrentSeasonMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteAllCurrentSeasonMembersAsync().ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncAllActiveCurrentSeasonMembersAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Uses GetService with a null check, so a missing registration logs and returns without
        /// setting _subSyncFailed and the run can still report success.
        /// </summary>
        private async Task SyncCalendarSeasonsAsync()
        {
            try
            {
                FileLogger.Log("[SyncCalendarSeasonsAsync] Entered.");
                var service = _serviceProvider.GetService(typeof(ISyncSqliteFromSql_CalendarSeasonService))
                    as ISyncSqliteFromSql_CalendarSeasonService;
                if (service == null)
                {
                    FileLogger.Log("[SyncCalendarSeasonsAsync] ERROR: service not resolved — likely stale WelvaDor.Data.dll.");
                    return;
                }
                FileLogger.Log("[SyncCalendarSeasonsAsync] Service resolved — syncing.");
                await service.RecreateAndLoadSqliteCalendarSeasonsAsync().ConfigureAwait(false);
                FileLogger.Log("[SyncCalendarSeasonsAsync] Completed successfully.");
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncCalendarSeasonsAsync] EXCEPTION: {ex.Message}"); }
        }

        /// <summary>
        /// Replaces the step text with its own message. Inside a batch the HideLoading calls below
        /// do nothing, so the indicator stays visible with this text until the routine's next Show.
        /// </summary>
        private async Task SyncLeaguesAsync()
        {
            try
            {
                _loadingService.Show("Downloading leagues from server...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_LeagueService>();
                Console.WriteLine("ISyncSqliteFromSql_LeagueService resolved successfully.");

                await service.RecreateAndLoadSqliteLeaguesAsync().ConfigureAwait(false);

                // On success and on both failure paths HideLoading is called, so outside a batch
                // the indicator never stays up after this helper.
                HideLoading();
                Console.WriteLine("UI: Sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncLeaguesAsync] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncLeaguesAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Loads the affiliate admin rows for one user and season;
        /// RunSyncRoutineForAffiliateAdminAsync later reads these rows to find the affiliates to
        /// download.
        /// </summary>
        private async Task SyncAffiliateAdminsAsync(int calendarSeasonId, string userEmail)
        {
            try
            {
                FileLogger.Log($"[SyncAffiliateAdminsAsync] Entering — calendarSeasonId={calendarSeasonId}, userEmail={userEmail}");
                var service = _serviceProvider.GetService(typeof(ISyncSqliteFromSql_AffiliateAdminService))
                    as ISyncSqliteFromSql_AffiliateAdminService;
                if (service == null)
                {
                    FileLogger.Log("[SyncAffiliateAdminsAsync] ERROR: ISyncSqliteFromSql_AffiliateAdminService not resolved — likely stale WelvaDor.Data.dll or DI construction failure.");
                    return;
                }
                // Count enumerates the returned collection only for the log line; a null result
                // would throw here and be reported through _subSyncFailed.
                var adminAffiliates = await service.RecreateAndLoadSqliteAffiliateAdminsAsync(calendarSeasonId, userEmail).ConfigureAwait(false);
                FileLogger.Log($"[SyncAffiliateAdminsAsync] Loaded {adminAffiliates.Count()} admin record(s) for {userEmail}");
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncAffiliateAdminsAsync(season,email)] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Season-only overload used by the federation routine; a missing service logs and returns
        /// without setting _subSyncFailed.
        /// </summary>
        private async Task SyncAffiliateAdminsAsync(int calendarSeasonId)
        {
            try
            {
                var service = _serviceProvider.GetService(typeof(ISyncSqliteFromSql_AffiliateAdminService))
                    as ISyncSqliteFromSql_AffiliateAdminService;
                if (service == null)
                {
                    FileLogger.Log("[SyncAffiliateAdminsAsync(season)] ERROR: ISyncSqliteFromSql_AffiliateAdminService not resolved — likely stale WelvaDor.Data.dll or DI construction failure.");
                    return;
                }
                FileLogger.Log("[SyncAffiliateAdminsAsync(season)] Service resolved — syncing.");
                await service.RecreateAndLoadSqliteAffiliateAdminsAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncAffiliateAdminsAsync(season)] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncAffiliateAdminsAsync(string userEmail)
        {
            try
            {
                var service = _serviceProvider.GetService(typeof(ISyncSqliteFromSql_AffiliateAdminService))
                    as ISyncSqliteFromSql_AffiliateAdminService;
                if (service == null)
                {
                    FileLogger.Log("[SyncAffiliateAdminsAsync(email)] ERROR: ISyncSqliteFromSql_AffiliateAdminService not resolved — likely stale WelvaDor.Data.dll or DI construction failure.");
                    return;
                }
                FileLogger.Log("[SyncAffiliateAdminsAsync(email)] Service resolved — syncing.");
                await service.RecreateAndLoadSqliteAffiliateAdminsAsync(userEmail).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncAffiliateAdminsAsync(email)] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncAffiliateAdminMembersAsync(int calendarSeasonId, string userEmail)
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_AffiliateAdminMemberService...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateAdminMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateAdminMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteAffiliateAdminMembersAsync(calendarSeasonId, userEmail).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncAffiliateAdminMembersAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        private async Task SyncMembersAsync(int calendarSeasonId, string userEmail, string userRole)
        {
            try
            {
                Console.WriteLine("Attempting to SyncMembersAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_MemberService>();
                await service.RecreateAndLoadSqliteMembersAsync(calendarSeasonId, userEmail ?? string.Empty, userRole ?? string.Empty).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                FileLogger.Log($"[SyncMembersAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Reloads member roles, then writes a change-log entry. Both steps share one try, so a
        /// failure while logging also sets _subSyncFailed even though the roles were already
        /// downloaded.
        /// </summary>
        private async Task SyncMemberRolesAsync()
        {
            try
            {
                Console.WriteLine("Attempting to SyncMemberRolesAsync...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_MemberRoleService>();
                await service.RecreateAndLoadSqliteMemberRolesAsync().ConfigureAwait(false);

                // Log the sync in SqliteChangeLog
                var logChangeService = _serviceProvider.GetService(typeof(WelvaDor.Data.Services.Sqlite.Interface.ILogChangeService))
                    as WelvaDor.Data.Services.Sqlite.Interface.ILogChangeService;
                if (logChangeService != null)
                {
                    // The signed-in email comes from secure storage under "auth_email"; when
                    // nothing is stored the entry is attributed to "System".
                    var userEmail = await Microsoft.Maui.Storage.SecureStorage.GetAsync("auth_email") ?? "System";
                    await logChangeService.LogChangeAsync("Member roles synced", "SqliteMemberRole", userEmail);
                }
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                FileLogger.Log($"[SyncMemberRolesAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        private async Task SyncAffiliateLeaguesAsync(IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_AffiliateLeagueService...");
                _loadingService.Show("Downloading affiliate leagues from server...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateLeagueService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateLeagueService resolved successfully.");
                await service.RecreateAndLoadSqliteAffiliateLeaguesAsync(associationFederationAffiliateIds, calendarSeasonId).ConfigureAwait(false);
                HideLoading();
                Console.WriteLine("UI: Sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeaguesAsync(affiliateIds,season)] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeaguesAsync(affiliateIds,season)] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        private async Task SyncAffiliateLeaguesAsync(int calendarSeasonId, IEnumerable<int> adminAffiliateIds)
        {
            try
            {
                _loadingService.Show("Downloading affiliate leagues (admin-scoped) from server...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateLeagueService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateLeagueService resolved successfully.");
                await service.RecreateAndLoadSqliteAffiliateLeaguesAsync(adminAffiliateIds, calendarSeasonId).ConfigureAwait(false);
                HideLoading();
                Console.WriteLine("UI: Sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeaguesAsync(season,adminIds)] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeaguesAsync(season,adminIds)] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Season-wide league download used by the federation and tech table routines; unlike the
        /// other league helpers it does not change the loading text.
        /// </summary>
        private async Task SyncAffiliateLeaguesAsync(int calendarSeasonId)
        {
            try
            {
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateLeagueService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateLeagueService resolved successfully.");
                await service.RecreateAndLoadSqliteAffiliateLeaguesAsync(calendarSeasonId).ConfigureAwait(false);
                HideLoading();
                Console.WriteLine("UI: Sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeaguesAsync(season)] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeaguesAsync(season)] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }
        /// <summary>
        /// Admin-scoped league download; same service and overload as the other ID-list helpers,
        /// with the season passed second.
        /// </summary>
        private async Task SyncAffiliateLeaguesByAdminAsync(int calendarSeasonId, IEnumerable<int> adminAffiliateIds)
        {
            try
            {
                _loadingService.Show("Downloading affiliate leagues from server...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateLeagueService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateLeagueService resolved successfully.");
                await service.RecreateAndLoadSqliteAffiliateLeaguesAsync(adminAffiliateIds, calendarSeasonId).ConfigureAwait(false);
                HideLoading();
                Console.WriteLine("UI: Sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeaguesByAdminAsync] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeaguesByAdminAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        private async Task SyncAffiliateMembersByCalendarSeasonIdAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncAffiliateMembersByCalendarSeasonId...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteAffiliateMembersAsync(calendarSeasonId).ConfigureAwait(false);

                HideLoading();
                Console.WriteLine("UI: Affiliate league members sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeagueMembersByCalendarSeasonId_FederationAsync] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeagueMembersByCalendarSeasonId_FederationAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }


        /// <summary>
        /// Season-wide team-member download. _isHardSync is read at call time, so it is true only
        /// while RunHardSyncAsync's batch is running.
        /// </summary>
        private async Task SyncAffiliateLeagueMembersByCalendarSeasonIdAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve SyncAffiliateLeagueMembersByCalendarSeasonId...");
                _loadingService.Show("Downloading team members (season-wide) from server...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateLeagueMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateLeagueMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteAffiliateLeagueMembersByCalendarSeasonAsync(calendarSeasonId, _isHardSync).ConfigureAwait(false);

                HideLoading();
                Console.WriteLine("UI: Affiliate league members sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeagueMembersByCalendarSeasonId_FederationAsync] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeagueMembersByCalendarSeasonId_FederationAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }


        private async Task SyncAffiliateLeagueMembersAsync(IEnumerable<int> affiliateLeagueV1Ids, int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_AffiliateLeagueMemberService...");
                _loadingService.Show("Downloading team members from server...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateLeagueMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateLeagueMemberService resolved successfully.");
                await service.RecreateAndLoadSqliteAffiliateLeagueMembersAsync(affiliateLeagueV1Ids, calendarSeasonId, _isHardSync).ConfigureAwait(false);

                HideLoading();
                Console.WriteLine("UI: Affiliate league members sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeagueMembersAsync] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeagueMembersAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Affiliate-scoped team-member download for the affiliate admin routine, with the same
        /// hard-sync flag as the season-wide helper.
        /// </summary>
        private async Task SyncAffiliateLeagueMembersByAdminAsync(IEnumerable<int> adminAffiliateIds, int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_AffiliateLeagueMembersByAdminAsync...");
                _loadingService.Show("Downloading team members (affiliate-scoped) from server...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AffiliateLeagueMemberService>();
                Console.WriteLine("ISyncSqliteFromSql_AffiliateLeagueMemberService resolved successfully.");
                // Count enumerates the ID list once for logging; callers pass a materialised list,
                // so nothing is queried again.
                FileLogger.Log($"[SyncAffiliateLeagueMembersByAdminAsync] Requesting members for {adminAffiliateIds.Count()} affiliate(s), season {calendarSeasonId}.");
                var members = await service.RecreateAndLoadSqliteAffiliateLeagueMembersByAffiliateAdminAsync(adminAffiliateIds, calendarSeasonId, _isHardSync).ConfigureAwait(false);
                FileLogger.Log($"[SyncAffiliateLeagueMembersByAdminAsync] Loaded {members.Count()} member record(s) from server.");

                HideLoading();
                Console.WriteLine("UI: Affiliate league members sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeagueMembersByAdminAsync] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncAffiliateLeagueMembersByAdminAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        private async Task SyncCalendarSeasonFixturesAsync(int calendarSeasonId)
        {
            try
            {
                Console.WriteLine("Attempting to resolve ISyncSqliteFromSql_CalendarSeasonFixtureService...");
                _loadingService.Show("Downloading calendar season fixtures from server...");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_CalendarSeasonFixtureService>();
                Console.WriteLine("ISyncSqliteFromSql_CalendarSeasonFixtureService resolved successfully.");
                await service.RecreateAndLoadSqliteCalendarSeasonFixturesAsync().ConfigureAwait(false);

                HideLoading();
                Console.WriteLine("UI: Calendar season fixtures sync completed successfully");
            }
            catch (TimeoutException tex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncCalendarSeasonFixturesAsync] TIMEOUT: {tex.Message}\n{tex.StackTrace}");
            }
            catch (Exception ex)
            {
                _subSyncFailed = true;
                HideLoading();
                FileLogger.Log($"[SyncCalendarSeasonFixturesAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }
        /// <summary>
        /// Counts local rows still waiting for upload along the affiliate admin path: flagged
        /// admins, flagged teams of the admins' affiliates, flagged members of those teams, flagged
        /// season members of those affiliates, and journal entries not confirmed as sent. Example:
        /// 1 flagged admin, 2 distinct flagged teams holding 3 flagged members, 0 flagged season
        /// members and 1 unconfirmed journal entry give 7.
        /// </summary>
        private async Task<int> GetPendingSyncUpCountAsync()
        {
            try
            {
                // Count pending rows along the affiliate admin path: admins → teams → team members & members.
                var adminService = _serviceProvider.GetService(typeof(ISqliteAffiliateAdminService))
                    as ISqliteAffiliateAdminService;
                // Without the admin service the method returns 0, and the caller then skips the
                // upload prompt.
                if (adminService == null) return 0;

                // Every local admin row is read; SyncRequired == true counts only explicit true,
                // so null and false rows are not pending.
                var admins = (await adminService.GetSqliteAffiliateAdminsAsync()).ToList();
                int adminCount = admins.Count(a => a.SyncRequired == true);

                // Distinct keeps each affiliate once, e.g. two admin rows for affiliate 5 produce
                // the single ID 5 for the queries below.
                var affiliateIds = admins.Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();

                var leagueService = _serviceProvider.GetService(typeof(ISqliteAffiliateLeagueService))
                    as ISqliteAffiliateLeagueService;
                var affiliateLeagueMemberService = _serviceProvider.GetService(typeof(WelvaDor.Data.Services.Sqlite.Interface.ISqliteAffiliateLeagueMemberService))
                    as WelvaDor.Data.Services.Sqlite.Interface.ISqliteAffiliateLeagueMemberService;
                var memberService = _serviceProvider.GetService(typeof(ISqliteCurrentSeasonMemberService))
                    as ISqliteCurrentSeasonMemberService;

                var uniqueTeams = new List<WelvaDor.Data.Models.Sqlite.SqliteAffiliateLeague>();
                if (leagueService != null)
                {
                    var teams = await leagueService.GetSqliteAffiliateLeaguesSyncRequiredFromSqliteAsync(affiliateIds).ConfigureAwait(false);
                    // Teams are de-duplicated by AffiliateLeagueV1Id, so a team returned twice
                    // counts once and its members are counted once.
                    uniqueTeams = teams.DistinctBy(t => t.AffiliateLeagueV1Id).ToList();
                }

                int teamMemberCount = 0;
                if (affiliateLeagueMemberService != null)
                {
                    foreach (var team in uniqueTeams)
                    {
                        // Team members are counted only for teams that are themselves flagged; a
                        // flagged member of an unflagged team does not count.
                        var teamMembers = await affiliateLeagueMemberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(team.AffiliateLeagueV1Id).ConfigureAwait(false);
                        if (teamMembers != null)
                            teamMemberCount += teamMembers.Count(m => m.SyncRequired == true);
                    }
                }

                int memberCount = 0;
                if (memberService != null)
                {
                    // Season members are filtered by the same affiliate IDs, so members of other
                    // affiliates are not counted.
                    var members = await memberService.GetSqliteCurrentSeasonMembersAsync(affiliateIds).ConfigureAwait(false);
                    memberCount = members.Count(m => m.SyncRequired == true);
                }

                // Each flagged team counts as one pending item, separately from its flagged
                // members.
                int total = adminCount + uniqueTeams.Count + teamMemberCount + memberCount;

                // Also count unsynced SqliteEntityUpdate log entries (member replacements, etc.)
                int entityUpdateCount = 0;
                var entityUpdateService = _serviceProvider.GetService(typeof(ISqliteEntityUpdateService))
                    as ISqliteEntityUpdateService;
                if (entityUpdateService != null)
                {
                    var updates = await entityUpdateService.GetSqliteEntityUpdatesAsync().ConfigureAwait(false);
                    // != true counts both false and null, so a journal entry whose upload result
                    // was never set is treated as pending.
                    entityUpdateCount = updates.Count(u => u.IsSyncToSqlServerSuccess != true);
                }
                total += entityUpdateCount;

                FileLogger.Log($"[GetPendingSyncUpCountAsync] admins={adminCount} teams={uniqueTeams.Count} teamMembers={teamMemberCount} members={memberCount} entityUpdates={entityUpdateCount} total={total}");
                return total;
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[GetPendingSyncUpCountAsync] Error: {ex.Message}");
                // Any error is logged and reported as 0, which lets the sync continue without the
                // upload prompt.
                return 0;
            }
        }

        /// <summary>
        /// Runs SQLite schema migrations once at app startup — before any sync routines start.
        /// This ensures all pages can safely query SQLite without hitting
        /// "no such column" errors if their own load races with the per-sync migration run.
        /// </summary>
        public async Task RunStartupMigrationsAsync()
        {
            try
            {
                FileLogger.Log("[RunStartupMigrationsAsync] Running SQLite schema migrations.");
                // Only the migrations run here; the table creation in DoOfflineSyncRoutineAsync
                // runs at the start of each sync.
                await ApplySchemaMigrationsAsync().ConfigureAwait(false);
                FileLogger.Log("[RunStartupMigrationsAsync] Migrations complete.");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so app start-up continues even if a migration
                // throws.
                FileLogger.Log($"[RunStartupMigrationsAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Creates the local tables the sync relies on, then runs the migrations. Every step reads
        /// or changes only SQLite, which is why both routines call this before checking the server.
        /// The Do* steps catch their own errors and their results are ignored, but an exception
        /// from ApplySchemaMigrationsAsync propagates to the caller.
        /// </summary>
        private async Task DoOfflineSyncRoutineAsync()
        {
            await DoSqliteEntityUpdateTableAsync().ConfigureAwait(false);
            await DoSqliteCurrentCalendarSeasonFixturesSyncAsync().ConfigureAwait(false);
            await DoSqliteCurrentCalendarSeasonFixtureMembersSyncAsync().ConfigureAwait(false);
            await DoSqliteDatabaseUpdateTableAsync().ConfigureAwait(false);
            await DoSqliteFederationFixtureChakkasSyncAsync().ConfigureAwait(false);
            await ApplySchemaMigrationsAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Most steps are wrapped in their own try block or call a helper that catches internally,
        /// so one failed migration does not stop the rest. The five CreateTableAsync calls near the
        /// middle are not wrapped; an exception there skips the remaining steps and reaches the
        /// caller.
        /// </summary>
        private async Task ApplySchemaMigrationsAsync()
        {
            // Migration: Create SqliteMemberRole table if it doesn't exist
            // This adds support for multi-applicable user roles without modifying core tables
            try
            {
                FileLogger.Log("[ApplySchemaMigrationsAsync] Creating SqliteMemberRole table...");
                // Failure is only logged as a warning; the column migration on SqliteMemberRoles
                // further down then logs its own error if the table is still missing.
                await _sqliteDropRecreateService.CreateTableAsync<SqliteMemberRole>().ConfigureAwait(false);
                FileLogger.Log("[ApplySchemaMigrationsAsync] SqliteMemberRole table created successfully.");
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[ApplySchemaMigrationsAsync] Warning: SqliteMemberRole migration failed: {ex.Message}");
            }

            // Migration: Drop and recreate SqliteAffiliateLeagueMember table to fix schema mismatch
            // Required because AffiliateLeagueMemberDateFrom was created as NOT NULL but sync logic sends null values
            try
            {
                FileLogger.Log("[ApplySchemaMigrationsAsync] Dropping and recreating SqliteAffiliateLeagueMember table to fix schema mismatch (AffiliateLeagueMemberDateFrom NOT NULL → nullable)...");
                // Only a table still holding the NOT NULL column (or no table) is recreated, so the
                // local team-member rows survive later runs.
                await using var db = await _serviceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>().CreateDbContextAsync().ConfigureAwait(false);
                var notNull = await db.Database.SqlQueryRaw<long>("SELECT \"notnull\" AS Value FROM pragma_table_info('SqliteAffiliateLeagueMembers') WHERE name = 'AffiliateLeagueMemberDateFrom'").ToListAsync().ConfigureAwait(false);
                // DefaultIfEmpty(1) turns "no row" into 1: a result of [1] or [] recreates the
                // table, [0] leaves it and its rows alone.
                if (notNull.DefaultIfEmpty(1).First() == 1)
                    await _sqliteDropRecreateService.DropAndRecreateTableAsync<SqliteAffiliateLeagueMember>().ConfigureAwait(false);
                FileLogger.Log("[ApplySchemaMigrationsAsync] SqliteAffiliateLeagueMember table dropped and recreated with corrected schema. Null values will now be accepted for AffiliateLeagueMemberDateFrom column.");
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[ApplySchemaMigrationsAsync] ERROR: SqliteAffiliateLeagueMember migration failed: {ex.Message}\n{ex.StackTrace}");
            }

            try
            {
                FileLogger.Log("[ApplySchemaMigrationsAsync] Creating SqliteAffiliateLeague table...");
                // Created before the column migrations below add columns to
                // SqliteAffiliateLeagues.
                await _sqliteDropRecreateService.CreateTableAsync<SqliteAffiliateLeague>().ConfigureAwait(false);
                FileLogger.Log("[ApplySchemaMigrationsAsync] SqliteAffiliateLeague table created successfully.");
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[ApplySchemaMigrationsAsync] Warning: SqliteAffiliateLeague migration failed: {ex.Message}");
            }

            // Create missing tables that exist in SQL Server but may not exist in SQLite
            await _sqliteDropRecreateService.CreateTableAsync<SqliteCurrentSeasonMember>().ConfigureAwait(false);
            // These calls run before the column helpers below, which add columns to some of these
            // tables.
            await _sqliteDropRecreateService.CreateTableAsync<SqliteFixtureGoalEvent>().ConfigureAwait(false);
            await _sqliteDropRecreateService.CreateTableAsync<SqliteFixtureCardEvent>().ConfigureAwait(false);
            await _sqliteDropRecreateService.CreateTableAsync<SqliteMemberOtp>().ConfigureAwait(false);
            await _sqliteDropRecreateService.CreateTableAsync<SqliteFixturePenaltyStrokeEvent>().ConfigureAwait(false);

            // Add Action column to event tables if missing
            await EnsureColumnExistsAsync("SqliteFixtureGoalEvents", "Action", "TEXT", "'Add'").ConfigureAwait(false);
            // Existing rows receive the 'Add' default because EnsureColumnExistsAsync adds the
            // column as NOT NULL with that default.
            await EnsureColumnExistsAsync("SqliteFixtureCardEvents", "Action", "TEXT", "'Add'").ConfigureAwait(false);
            await EnsureColumnExistsAsync("SqliteFixturePenaltyStrokeEvents", "Action", "TEXT", "'Add'").ConfigureAwait(false);

            // Add CoachMemberId and ManagerMemberId columns to SqliteAffiliateLeagues if missing
            await EnsureNullableColumnExistsAsync("SqliteAffiliateLeagues", "CoachMemberId", "INTEGER").ConfigureAwait(false);
            // Added as plain nullable columns, so existing rows read null for the coach and
            // manager fields.
            await EnsureNullableColumnExistsAsync("SqliteAffiliateLeagues", "ManagerMemberId", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteAffiliateLeagues", "CoachFullname", "TEXT").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteAffiliateLeagues", "ManagerFullname", "TEXT").ConfigureAwait(false);

            await EnsureNullableColumnExistsAsync("SqliteFixturePenaltyStrokeEvents", "MemberId", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixturePenaltyStrokeEvents", "MemberFullname", "TEXT").ConfigureAwait(false);

            await EnsureNullableColumnExistsAsync("SqliteFederationOfficials", "MemberId", "INTEGER").ConfigureAwait(false);

            await EnsureNullableColumnExistsAsync("SqliteFederationOfficials", "MemberId", "INTEGER").ConfigureAwait(false);

            // Migration: Add IsDelete column to SqliteMemberRoles if it doesn't exist
            await EnsureColumnExistsAsync("SqliteMemberRoles", "IsDelete", "INTEGER", "0").ConfigureAwait(false);

            // Migration: Add IsDelete column to SqliteAffiliateAdmins if it doesn't exist
            await EnsureColumnExistsAsync("SqliteAffiliateAdmins", "IsDelete", "INTEGER", "0").ConfigureAwait(false);

            // Migration: Ensure SyncRequired column exists on every SqliteEntity table (ISyncableEntity)
            FileLogger.Log("[ApplySchemaMigrationsAsync] Ensuring SyncRequired column exists for all ISyncableEntity tables...");
            // Each call checks first and adds only a missing column, so running this list on every
            // sync is harmless for tables that already have the column.
            await EnsureNullableColumnExistsAsync("SqliteLeagues",                 "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteAffiliateLeagues",         "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteCurrentSeasonMembers",     "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixtureMembers",           "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFederationOfficials",      "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteAffiliateAdmins",          "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteAffiliateLeagueMembers",   "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixtureGoalEvents",        "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixtureCardEvents",        "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixturePenaltyEvents",     "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixturePenaltyCornerEvents", "SyncRequired", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixturePenaltyStrokeEvents", "SyncRequired", "INTEGER").ConfigureAwait(false);

            // Migration: Ensure IsSyncToSqlServerSuccess column exists on every SqliteEntity table (ISyncableEntity)
            FileLogger.Log("[ApplySchemaMigrationsAsync] Ensuring IsSyncToSqlServerSuccess column exists for all ISyncableEntity tables...");
            // Nullable like SyncRequired; GetPendingSyncUpCountAsync treats a null here as not yet
            // confirmed.
            await EnsureNullableColumnExistsAsync("SqliteLeagues",                 "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteAffiliateLeagues",         "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteCurrentSeasonMembers",     "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixtureMembers",           "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFederationOfficials",      "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteAffiliateAdmins",          "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteAffiliateLeagueMembers",   "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixtureGoalEvents",        "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixtureCardEvents",        "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixturePenaltyEvents",     "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixturePenaltyCornerEvents", "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            await EnsureNullableColumnExistsAsync("SqliteFixturePenaltyStrokeEvents", "IsSyncToSqlServerSuccess", "INTEGER").ConfigureAwait(false);
            FileLogger.Log("[ApplySchemaMigrationsAsync] ISyncableEntity column migrations complete.");

            // Migration: Ensure unique index on affiliate league member.
            // This guard avoids the runtime 'UNIQUE constraint failed' thrown during bulk syncs.
            await EnsureAffiliateLeagueMemberUniqueIndexAsync().ConfigureAwait(false);
        }

        private async Task EnsureNullableColumnExistsAsync(string tableName, string columnName, string columnType)
        {
            try
            {
                var dbFactory = _serviceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>();
                await using var db = await dbFactory.CreateDbContextAsync().ConfigureAwait(false);
                var conn = db.Database.GetDbConnection();
                await conn.OpenAsync().ConfigureAwait(false);
                try
                {
                    bool columnExists = false;
                    using var cmd = conn.CreateCommand();
                    // Opened explicitly and closed in the finally block, because raw commands on
                    // the context's connection need an open connection.
                    cmd.CommandText = $"PRAGMA table_info({tableName});";
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                    {
                        while (await reader.ReadAsync().ConfigureAwait(false))
                        {
                            // SQLite identifiers are case-insensitive, so the comparison ignores
                            // case, e.g. "syncrequired" counts as "SyncRequired".
                            if (string.Equals(reader["name"]?.ToString(), columnName, StringComparison.OrdinalIgnoreCase))
                            {
                                columnExists = true;
                                break;
                            }
                        }
                    }

                    if (!columnExists)
                    {
                        using var alterCmd = conn.CreateCommand();
                        // No NOT NULL or default is added, so every existing row gets null in the
                        // new column.
                        alterCmd.CommandText = $"ALTER TABLE [{tableName}] ADD COLUMN [{columnName}] {columnType};";
                        await alterCmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        FileLogger.Log($"[EnsureNullableColumnExistsAsync] Added column [{columnName}] to [{tableName}].");
                    }
                }
                finally
                {
                    await conn.CloseAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[EnsureNullableColumnExistsAsync] Error adding [{columnName}] to [{tableName}]: {ex.Message}");
            }
        }

        /// <summary>
        /// Same check as EnsureNullableColumnExistsAsync, but adds the column as NOT NULL with a
        /// default. SQLite accepts ADD COLUMN with NOT NULL only when a non-null default is given,
        /// which also fills existing rows, e.g. IsDelete becomes 0 on every existing admin row.
        /// </summary>
        private async Task EnsureColumnExistsAsync(string tableName, string columnName, string columnType, string defaultValue)
        {
            try
            {
                var dbFactory = _serviceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>();
                await using var db = await dbFactory.CreateDbContextAsync().ConfigureAwait(false);
                var conn = db.Database.GetDbConnection();
                await conn.OpenAsync().ConfigureAwait(false);
                try
                {
                    bool columnExists = false;
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = $"PRAGMA table_info({tableName});";
                    using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                    {
                        while (await reader.ReadAsync().ConfigureAwait(false))
                        {
                            if (string.Equals(reader["name"]?.ToString(), columnName, StringComparison.OrdinalIgnoreCase))
                            {
                                columnExists = true;
                                break;
                            }
                        }
                    }

                    if (!columnExists)
                    {
                        using var alterCmd = conn.CreateCommand();
                        // defaultValue is inserted as SQL text, so callers pass it already quoted
                        // where needed, e.g. "'Add'" for text and "0" for integers.
                        alterCmd.CommandText = $"ALTER TABLE [{tableName}] ADD COLUMN [{columnName}] {columnType} NOT NULL DEFAULT {defaultValue};";
                        await alterCmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        FileLogger.Log($"[EnsureColumnExistsAsync] Added column [{columnName}] to [{tableName}].");
                    }
                }
                finally
                {
                    await conn.CloseAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[EnsureColumnExistsAsync] Error adding [{columnName}] to [{tableName}]: {ex.Message}");
            }
        }

        /// <summary>
        /// Removes duplicate team-member rows, then creates the unique index on member, league and
        /// season. The delete must come first, because CREATE UNIQUE INDEX fails while duplicates
        /// exist. Both steps run on every call; once the index exists the delete finds nothing to
        /// remove.
        /// </summary>
        private async Task EnsureAffiliateLeagueMemberUniqueIndexAsync()
        {
            try
            {
                var dbFactory = _serviceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>();
                await using var db = await dbFactory.CreateDbContextAsync().ConfigureAwait(false);

                var conn = db.Database.GetDbConnection();
                await conn.OpenAsync().ConfigureAwait(false);
                try
                {
                    // First, remove duplicates that would violate a unique index on the key columns.
                    using (var dedupeCmd = conn.CreateCommand())
                    {
                        // Keeps the row with the smallest rowid in each key group, e.g. rows 4 and
                        // 9 with the same member, league and season leave row 4. GROUP BY puts
                        // null keys into one group, so those duplicates are collapsed as well.
                        dedupeCmd.CommandText = @"
DELETE FROM SqliteAffiliateLeagueMembers
WHERE rowid NOT IN (
    SELECT MIN(rowid)
    FROM SqliteAffiliateLeagueMembers
    GROUP BY AffiliateMemberV1Id, AffiliateLeagueV1Id, CalendarSeasonId
);";
                        // ExecuteNonQueryAsync returns the number of deleted rows, which is logged
                        // only when greater than zero.
                        var removed = await dedupeCmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                        if (removed > 0)
                            FileLogger.Log($"[EnsureAffiliateLeagueMemberUniqueIndexAsync] Removed {removed} duplicate affiliate league member row(s) before indexing.");
                    }

                    // Ensure the unique index exists so InsertOrUpdate can rely on DB conflict behavior.
                    using (var indexCmd = conn.CreateCommand())
                    {
                        // IF NOT EXISTS makes repeat runs no-ops, and the index name is fixed, so
                        // an existing index with that name is kept as it is.
                        indexCmd.CommandText = @"
CREATE UNIQUE INDEX IF NOT EXISTS IX_SqliteAffiliateLeagueMembers_AffiliateMemberLeagueSeason
ON SqliteAffiliateLeagueMembers (AffiliateMemberV1Id, AffiliateLeagueV1Id, CalendarSeasonId);";
                        await indexCmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }

                    FileLogger.Log("[EnsureAffiliateLeagueMemberUniqueIndexAsync] Unique index ensured for (AffiliateMemberV1Id, AffiliateLeagueV1Id, CalendarSeasonId).");
                }
                finally
                {
                    await conn.CloseAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[EnsureAffiliateLeagueMemberUniqueIndexAsync] Error ensuring unique index: {ex.Message}");
            }
        }

        /// <summary>
        /// Each Do* method creates one table, logs any error, and returns true or false;
        /// DoOfflineSyncRoutineAsync ignores the result and continues.
        /// </summary>
        private async Task<bool> DoSqliteDatabaseUpdateTableAsync()
        {
            try
            {
                await _sqliteDropRecreateService.CreateTableAsync<SqliteDatabaseUpdate>().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[DoSqliteDatabaseUpdateTableAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
                return false;
            }
        }

        private async Task<bool> DoSqliteCurrentCalendarSeasonFixturesSyncAsync()
        {
            try
            {
                await _sqliteDropRecreateService.CreateTableAsync<SqliteCurrentCalendarSeasonFixture>().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[DoSqliteCurrentCalendarSeasonFixturesSyncAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
                return false;
            }
        }

        private async Task<bool> DoSqliteCurrentCalendarSeasonFixtureMembersSyncAsync()
        {
            try
            {
                await _sqliteDropRecreateService.CreateTableAsync<SqliteFixtureMember>().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[DoSqliteCurrentCalendarSeasonFixtureMembersSyncAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
                return false;
            }
        }

        private async Task<bool> DoSqliteEntityUpdateTableAsync()
        {
            try
            {
                await _sqliteDropRecreateService.CreateTableAsync<SqliteEntityUpdate>().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[DoSqliteEntityUpdateTableAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
                return false;
            }
        }

        private async Task<bool> DoSqliteFederationFixtureChakkasSyncAsync()
        {
            try
            {
                await _sqliteDropRecreateService.CreateTableAsync<SqliteFederationFixtureChakka>().ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                FileLogger.Log($"[DoSqliteFederationFixtureChakkasSyncAsync] ERROR: {ex.Message}\n{ex.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Runs in the mandatory step after the admins download and before members; a failure only
        /// sets _subSyncFailed.
        /// </summary>
        private async Task SyncAspNetUsersAsync()
        {
            try
            {
                FileLogger.Log("[SyncAspNetUsersAsync] Entered.");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_AspNetUserService>();
                FileLogger.Log("[SyncAspNetUsersAsync] Service resolved successfully.");
                await service.RecreateAndLoadSqliteAspNetUsersAsync().ConfigureAwait(false);
                FileLogger.Log("[SyncAspNetUsersAsync] Completed successfully.");
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncAspNetUsersAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }

        /// <summary>
        /// Downloads member OTP rows into the table created by the migrations; no user filter is
        /// passed.
        /// </summary>
        private async Task SyncMemberOtpAsync()
        {
            try
            {
                FileLogger.Log($"[SyncMemberOtpAsync] Syncing OTP.");
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_MemberOtpService>();
                await service.RecreateAndLoadSqliteMemberOtpsAsync().ConfigureAwait(false);
                FileLogger.Log("[SyncMemberOtpAsync] Completed.");
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncMemberOtpAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }


        private async Task SyncMandatoryForAllRoles()
        {
        }

        /// <summary>
        /// Standings are loaded for the season chosen in DoOnlineMandatoryRoutineAsync, as the last
        /// mandatory step.
        /// </summary>
        private async Task SyncLeagueStandingsAsync(int calendarSeasonId)
        {
            try
            {
                var service = _serviceProvider.GetRequiredService<ISyncSqliteFromSql_LeagueStandingsService>();
                await service.RecreateAndLoadSqliteLeagueStandingsAsync(calendarSeasonId).ConfigureAwait(false);
            }
            catch (Exception ex) { _subSyncFailed = true; FileLogger.Log($"[SyncLeagueStandingsAsync] ERROR: {ex.Message}\n{ex.StackTrace}"); }
        }
    }
}
