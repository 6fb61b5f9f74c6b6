/*
 * Uploads locally recorded changes to the server while the device is online.
 * ProcessPendingUpdatesAsync reads the entity-update log and keeps the entries not yet synced. It
 * groups them by entity type name and calls DispatchAsync once per type. DispatchAsync routes to
 * one Sync method, which gathers that table's sync-required rows from its local service and hands
 * them to the sync-up service. A type's log entries are passed back to the update service only
 * when its dispatch returns true; otherwise they stay pending for a later run. A shared flag stops
 * runs from overlapping, and one dialog at the end lists the uploaded and failed types.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Helpers;
using System.Text;

namespace CalraNex.Services;

public class PendingEntitySyncService : IPendingEntitySyncService
{
    private readonly IConnectivityService _connectivityService;
    private readonly ILoadingService _loadingService;
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
    private readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;
    private readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;
    private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
    private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
    private readonly ISqliteFixtureMemberService _sqliteFixtureMemberService;
    private readonly ISqliteFixtureGoalEventService _sqliteFixtureGoalEventService;
    private readonly ISqliteFixtureCardEventService _sqliteFixtureCardEventService;
    private readonly ISqliteFixturePenaltyCornerEventService _sqliteFixturePenaltyCornerEventService;
    private readonly ISqliteFixturePenaltyStrokeEventService _sqliteFixturePenaltyStrokeEventService;
    private readonly ISqliteFederationFixtureService _sqliteFederationFixtureService;
    private readonly ISqliteFederationOfficialService _sqliteFederationOfficialService;
    private readonly ISqliteMemberRoleService _sqliteMemberRoleService;
    private readonly ISqliteMemberOtpService _sqliteMemberOtpService;
    /// <summary>
    /// Every upload in this class goes through this service, and its boolean answer decides whether
    /// a type counts as succeeded.
    /// </summary>
    private readonly IDataSyncUpService _dataSyncUpService;
    /// <summary>
    /// Run guard: 0 means idle and 1 means a run is in progress. It is changed only through
    /// Interlocked, so two concurrent callers cannot both start a run.
    /// </summary>
    private int _running = 0;

    public PendingEntitySyncService(
        IConnectivityService connectivityService,
        ILoadingService loadingService,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        ISqliteAffiliateAdminService sqliteAffiliateAdminService,
        ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
        ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
        ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
        ISqliteFixtureMemberService sqliteFixtureMemberService,
        ISqliteFixtureGoalEventService sqliteFixtureGoalEventService,
        ISqliteFixtureCardEventService sqliteFixtureCardEventService,
        ISqliteFixturePenaltyCornerEventService sqliteFixturePenaltyCornerEventService,
        ISqliteFixturePenaltyStrokeEventService sqliteFixturePenaltyStrokeEventService,
        ISqliteFederationFixtureService sqliteFederationFixtureService,
        ISqliteFederationOfficialService sqliteFederationOfficialService,
        ISqliteMemberRoleService sqliteMemberRoleService,
        ISqliteMemberOtpService sqliteMemberOtpService,
        IDataSyncUpService dataSyncUpService,
        IAlertService alertService)
    {
        _connectivityService = connectivityService;
        _loadingService = loadingService;
        _sqliteEntityUpdateService = sqliteEntityUpdateService;
        _sqliteAffiliateAdminService = sqliteAffiliateAdminService;
        _sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;
        _sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
        _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
        _sqliteFixtureMemberService = sqliteFixtureMemberService;
        _sqliteFixtureGoalEventService = sqliteFixtureGoalEventService;
        _sqliteFixtureCardEventService = sqliteFixtureCardEventService;
        _sqliteFixturePenaltyCornerEventService = sqliteFixturePenaltyCornerEventService;
        _sqliteFixturePenaltyStrokeEventService = sqliteFixturePenaltyStrokeEventService;
        _sqliteFederationFixtureService = sqliteFederationFixtureService;
        _sqliteFederationOfficialService = sqliteFederationOfficialService;
        _sqliteMemberRoleService = sqliteMemberRoleService;
        _sqliteMemberOtpService = sqliteMemberOtpService;
        _dataSyncUpService = dataSyncUpService;
    }

    public async Task ProcessPendingUpdatesAsync()
    {
        // A forced offline mode skips the upload even when a connection exists. This check runs
        // before the guard is taken, so returning here leaves nothing to reset.
        if (!_connectivityService.IsOnline || _connectivityService.IsOfflineForced)
        {
            return;
        }

        // This sets the flag to 1 only if it was 0. A second caller sees 1 and returns at once
        // instead of waiting or queueing.
        if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
        {
            FileLogger.Log("[PendingEntitySync] Already running — skipping.");
            return;
        }

        var succeeded = new List<string>();
        var failed = new List<string>();

        try
        {
            var allUpdates = await _sqliteEntityUpdateService.GetSqliteEntityUpdatesAsync();
            // The filter `!= true` treats both false and null as not yet synced, so entries whose
            // sync state was never set are included.
            var allPending = allUpdates
                .Where(u => u.IsSyncToSqlServerSuccess != true)
                .ToList();

            // This return is inside the try, so the finally block still hides the loader and
            // clears the run flag.
            if (allPending.Count == 0)
            {
                FileLogger.Log("[PendingEntitySync] No pending entity updates found.");
                return;
            }

            FileLogger.Log($"[PendingEntitySync] Processing {allPending.Count} pending update(s).");

            var entityTypes = allPending
                .Select(u => u.EntityUpdated)
                .Distinct()
                .ToList();

            foreach (var entityType in entityTypes)
            {
                // For example, if two Member entries and one AffiliateLeague entry are pending,
                // there are two dispatches. The summary then reads "✔ Members (2)" and "✔ Teams
                // (1)" if both succeed.
                var recordsForType = allPending
                    .Where(u => u.EntityUpdated == entityType)
                    .ToList();

                var friendlyName = FriendlyLabel(entityType);
                _loadingService.Show($"Uploading {friendlyName} ({recordsForType.Count} record(s))...");

                FileLogger.Log($"[PendingEntitySync] Dispatching {recordsForType.Count} record(s) for entity '{entityType}'.");

                // The dispatch sends every flagged row of the type's own table, not only the rows
                // named by these log entries. ConfigureAwait(false) lets later code resume off the
                // UI thread, which is why the dialogs below are marshalled through MainThread.
                var success = await DispatchAsync(entityType).ConfigureAwait(false);

                if (success)
                {
                    // Each record is passed back separately. A failure is only logged; it does not
                    // stop the remaining records, and the type is still listed as succeeded.
                    foreach (var record in recordsForType)
                    {
                        try
                        {
                            await _sqliteEntityUpdateService.UpdateAsync(record).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Log($"[PendingEntitySync] Failed to mark record {record.SqliteEntityUpdateId} as synced: {ex.Message}");
                        }
                    }
                    succeeded.Add($"✔ {friendlyName} ({recordsForType.Count})");
                    FileLogger.Log($"[PendingEntitySync] '{entityType}' synced successfully.");
                }
                else
                {
                    // Nothing is written back for a failed type, so its entries still match the
                    // pending filter on the next run.
                    failed.Add($"✘ {friendlyName} ({recordsForType.Count})");
                    FileLogger.Log($"[PendingEntitySync] '{entityType}' sync failed — will retry on next connectivity restore.");
                }
            }

            // The loader is hidden before the dialog so the summary is not shown behind it.
            _loadingService.Hide();

            var sb = new StringBuilder();
            if (succeeded.Count > 0)
            {
                sb.AppendLine("Successfully uploaded:");
                foreach (var s in succeeded)
                    sb.AppendLine($"  {s}");
            }
            if (failed.Count > 0)
            {
                // This adds a blank line between the two sections only when a success section was
                // written above.
                if (sb.Length > 0) sb.AppendLine();
                sb.AppendLine("Failed to upload (will retry later):");
                foreach (var f in failed)
                    sb.AppendLine($"  {f}");
            }

            // The message cannot be empty here, because at least one type was processed and every
            // type lands in one of the two lists.
            var dialogTitle = failed.Count == 0 ? "Upload Complete" : "Upload Completed with Errors";
            // Trim drops the trailing newline left by the last AppendLine.
            var dialogMessage = sb.ToString().Trim();
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await WinUIDialogHelper.ShowAlertAsync(dialogTitle, dialogMessage, "OK", null);
            });
        }
        catch (Exception ex)
        {
            // This point is reached by errors outside the per-type dispatch, such as a failure
            // reading the update log, because DispatchAsync catches its own exceptions.
            _loadingService.Hide();
            FileLogger.Log($"[PendingEntitySync] Unexpected error: {ex.Message}\n{ex.StackTrace}");
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await WinUIDialogHelper.ShowAlertAsync("Upload Failed", $"An error occurred during upload:\n{ex.Message}", "OK", null);
            });
        }
        finally
        {
            // Runs on every exit path, including the early returns. Clearing the flag here lets
            // the next call start a fresh run.
            _loadingService.Hide();
            Interlocked.Exchange(ref _running, 0);
        }
    }

    /// <summary>
    /// Returns true only when the routed Sync method reports success. An unknown type name or any
    /// exception gives false, so that type's log entries remain pending.
    /// </summary>
    private async Task<bool> DispatchAsync(string entityType)
    {
        try
        {
            // Keys must match the stored EntityUpdated values exactly, as case-sensitive strings.
            // Some keys carry the Sqlite prefix and some do not, and they are used as they stand.
            switch (entityType)
            {
                case "SqliteMemberRole":
                    return await SyncMemberRolesAsync().ConfigureAwait(false);
                case "SqliteMemberOtp":
                    return await SyncMemberOtpAsync().ConfigureAwait(false);
                case "Member":
                    return await SyncMembersAsync().ConfigureAwait(false);
                case "AffiliateLeagueMember":
                    return await SyncAffiliateLeagueMembersAsync().ConfigureAwait(false);
                case "AffiliateLeague":
                    return await SyncAffiliateLeaguesAsync().ConfigureAwait(false);
                case "AffiliateAdmin":
                    return await SyncAffiliateAdminsAsync().ConfigureAwait(false);
                case "SqliteFederationFixture":
                    return await SyncFederationFixturesAsync().ConfigureAwait(false);
                case "SqliteFixtureMember":
                    return await SyncFixtureMembersAsync().ConfigureAwait(false);
                case "SqliteFederationOfficial":
                    return await SyncFederationOfficialsAsync().ConfigureAwait(false);
                case "SqliteFixtureGoalEvents":
                    return await SyncFixtureGoalEventsAsync().ConfigureAwait(false);
                case "FixturePenaltyCornerEvents":
                    return await SyncFixturePenaltyCornerEventsAsync().ConfigureAwait(false);
                case "SqliteFixturePenaltyStrokeEvent":
                    return await SyncFixturePenaltyStrokeEventsAsync().ConfigureAwait(false);
                case "FixtureCardEvents":
                    return await SyncFixtureCardEventsAsync().ConfigureAwait(false);
                default:
                    // An unrecognised name is reported as a failed type, so its entries are
                    // retried on every run.
                    return LogUnknownType(entityType);
            }
        }
        catch (Exception ex)
        {
            // Turning the exception into false lets the outer loop continue with the remaining
            // types.
            FileLogger.Log($"[PendingEntitySync] DispatchAsync('{entityType}') threw: {ex.Message}");
            return false;
        }
    }

    private static bool LogUnknownType(string entityType)
    {
        FileLogger.Log($"[PendingEntitySync] Unknown EntityUpdated value '{entityType}' — skipping.");
        return false;
    }

    /// <summary>
    /// Builds the label used in the loader text and the summary dialog. Types without an entry fall
    /// back to the raw name; for example, "SqliteFixturePenaltyStrokeEvent" is shown as is. A null
    /// type is shown as "Unknown".
    /// </summary>
    private static string FriendlyLabel(string entityType) => entityType switch
    {
        "Member" => "Members",
        "AffiliateLeagueMember" => "Team Members",
        "AffiliateLeague" => "Teams",
        "AffiliateAdmin" => "Affiliate Admins",
        "SqliteFixtureMember" => "Fixture Members",
        "SqliteFixtureGoalEvents" => "Goal Events",
        "FixtureCardEvents" => "Card Events",
        "FixturePenaltyCornerEvents" => "Penalty Corner Events",
        "SqliteFederationFixture" => "Fixture Results",
        "SqliteFederationOfficial" => "Federation Officials",
        "SqliteMemberRole" => "Member Roles",
        "SqliteMemberOtp" => "Member OTP",
        _ => entityType ?? "Unknown"
    };

    private async Task<bool> SyncMembersAsync()
    {
        // Distinct affiliate ids of the locally stored admins, used to limit the upload to those
        // admins' affiliates.
        var adminAssociationIds = (await _sqliteAffiliateAdminService.GetSqliteAffiliateAdminsAsync())
            .ToList().Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();

        // The affiliate filter is applied by the query itself. Members whose SyncRequired is null
        // or false are dropped.
        var pendingMembers = (await _sqliteCurrentSeasonMemberService.GetSqliteCurrentSeasonMembersAsync(adminAssociationIds).ConfigureAwait(false))
            .Where(m => m.SyncRequired == true)
            .ToList();

        // An empty result counts as success, so the log entries that triggered this type are still
        // passed back.
        if (pendingMembers.Count == 0) return true;
        return await _dataSyncUpService.SyncUpMembersAsync(pendingMembers).ConfigureAwait(false);
    }

    private async Task<bool> SyncAffiliateLeagueMembersAsync()
    {
        // Unlike the member query, all flagged team member rows are fetched first and then
        // narrowed in memory to these affiliate ids.
        var adminAssociationIds = (await _sqliteAffiliateAdminService.GetSqliteAffiliateAdminsAsync())
            .ToList().Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();
            

        // The team member rows carry the flag themselves (a shirt number or a new team member
        // flags only the member row), so every flagged row of the admins' affiliates is sent.
        var pendingLeagueMembers = (await _sqliteAffiliateLeagueMemberService
            .GetSqliteAffiliateLeagueMembersByAffiliateAdminSyncRequiredAsync().ConfigureAwait(false))
            .Where(m => adminAssociationIds.Contains(m.AssociationFederationAffiliateId)).ToList();

        if (pendingLeagueMembers.Count == 0) return true;
        return await _dataSyncUpService.SyncUpAffiliateLeagueMembersAsync(pendingLeagueMembers).ConfigureAwait(false);
    }

    private async Task<bool> SyncAffiliateLeaguesAsync()
    {
        var adminAssociationIds = (await _sqliteAffiliateAdminService.GetSqliteAffiliateAdminsAsync())
            .ToList().Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();
            

        // DistinctBy keeps the first row for each AffiliateLeagueV1Id. If the query returns the
        // same league more than once, it is uploaded once.
        var pendingAffiliateLeagues = (await _sqliteAffiliateLeagueService.GetSqliteAffiliateLeaguesSyncRequiredFromSqliteAsync(adminAssociationIds).ConfigureAwait(false))
            .DistinctBy(x=>x.AffiliateLeagueV1Id)
            .ToList();

        if (pendingAffiliateLeagues.Count == 0) return true;
        return await _dataSyncUpService.SyncUpAffiliateLeaguesAsync(pendingAffiliateLeagues).ConfigureAwait(false);
    }

    private async Task<bool> SyncAffiliateAdminsAsync()
    {
        // Admins are not narrowed by affiliate. Every locally stored admin whose SyncRequired is
        // exactly true is sent.
        var pending = (await _sqliteAffiliateAdminService.GetSqliteAffiliateAdminsAsync())
            .Where(a => a.SyncRequired == true)
            .ToList();

        if (pending.Count == 0) return true;
        return await _dataSyncUpService.SyncUpAffiliateAdminsAsync(pending).ConfigureAwait(false);
    }

    private async Task<bool> SyncFixtureMembersAsync()
    {
        var pendingFixtureMembers = (await _sqliteFixtureMemberService.GetFixtureMembersSyncRequiredAsync().ConfigureAwait(false)).ToList();
        var deletedFixtureMembers = (await _sqliteFixtureMemberService.GetDeletedSyncRequiredAsync().ConfigureAwait(false)).ToList();

        // True is returned early only when both lists are empty. Otherwise the result comes from
        // uploading the pending list.
        if (pendingFixtureMembers.Count == 0 && deletedFixtureMembers.Count == 0) return true;
        return await _dataSyncUpService.SyncUpFixtureMembersAsync(pendingFixtureMembers).ConfigureAwait(false);
    }
    /// <summary>
    /// Like the card, penalty, fixture, official and role methods below, this follows one pattern.
    /// It fetches the flagged rows, treats none as success, and otherwise returns the sync-up
    /// service's answer for the whole batch.
    /// </summary>
    private async Task<bool> SyncFixtureGoalEventsAsync()
    {
        var pending = (await _sqliteFixtureGoalEventService.GetFixtureGoalEventsSyncRequiredAsync().ConfigureAwait(false)).ToList();

        if (pending.Count == 0) return true;
        return await _dataSyncUpService.SyncUpFixtureGoalEventsAsync(pending).ConfigureAwait(false);
    }
    private async Task<bool> SyncFixtureCardEventsAsync()
    {
        var pending = (await _sqliteFixtureCardEventService.GetFixtureCardEventsSyncRequiredAsync().ConfigureAwait(false)).ToList();

        if (pending.Count == 0) return true;
        return await _dataSyncUpService.SyncUpFixtureCardEventsAsync(pending).ConfigureAwait(false);
    }
    private async Task<bool> SyncFixturePenaltyCornerEventsAsync()
    {
        var pending = (await _sqliteFixturePenaltyCornerEventService.GetFixturePenaltyCornerEventsSyncRequiredAsync().ConfigureAwait(false)).ToList();

        if (pending.Count == 0) return true;
        return await _dataSyncUpService.SyncUpFixturePenaltyCornerEventsAsync(pending).ConfigureAwait(false);
    }
    private async Task<bool> SyncFixturePenaltyStrokeEventsAsync()
    {
        var pending = (await _sqliteFixturePenaltyStrokeEventService.GetFixturePenaltyStrokeEventsSyncRequiredAsync().ConfigureAwait(false)).ToList();

        if (pending.Count == 0) return true;
        return await _dataSyncUpService.SyncUpFixturePenaltyStrokeEventsAsync(pending).ConfigureAwait(false);
    }
    private async Task<bool> SyncFederationFixturesAsync()
    {
        var pending = (await _sqliteFederationFixtureService.GetFixturesSyncRequiredAsync().ConfigureAwait(false)).ToList();

        if (pending.Count == 0) return true;
        return await _dataSyncUpService.SyncUpFederationFixturesAsync(pending).ConfigureAwait(false);
    }
    private async Task<bool> SyncFederationOfficialsAsync()
    {
        var pending = (await _sqliteFederationOfficialService.GetOfficialsSyncRequiredAsync().ConfigureAwait(false)).ToList();

        if (pending.Count == 0) return true;
        return await _dataSyncUpService.SyncUpFederationOfficialsAsync(pending).ConfigureAwait(false);
    }

    private async Task<bool> SyncMemberRolesAsync()
    {
        var pending = (await _sqliteMemberRoleService.GetMemberRolesSyncRequiredAsync().ConfigureAwait(false)).ToList();
        if (pending.Count == 0) return true;
        return await _dataSyncUpService.SyncUpMemberRolesAsync(pending).ConfigureAwait(false);
    }

    private async Task<bool> SyncMemberOtpAsync()
    {
        var pending = (await _sqliteMemberOtpService.GetAllSyncRequiredAsync().ConfigureAwait(false)).ToList();
        if (pending.Count == 0) return true;
        // OTP sync is sent one-by-one
        bool allSucceeded = true;
        // Every flagged OTP is attempted even after a failure. A single false result makes the
        // whole type fail, so its log entries stay pending.
        foreach (var otp in pending)
        {
            bool result = await _dataSyncUpService.SyncUpMemberOtpAsync(otp).ConfigureAwait(false);
            if (!result) allSucceeded = false;
        }
        return allSucceeded;
    }
}
