/*
 * Pushes locally edited SQLite rows for members, teams, admins, fixtures, fixture line-ups,
 * scorecard events, officials, roles and verification codes to the remote SQL Server side, and
 * counts the rows still waiting. Most push methods follow the same shape. They confirm the server
 * is reachable and hand the rows to a sync or SQL Server service. Only when that call reports
 * success do they clear SyncRequired on each row and write it back through the matching SQLite
 * service, so rows that fail stay flagged for a later run. In most methods, failures and
 * exceptions are logged to the console and returned as false rather than thrown.
 * RunAffiliateAdminSyncUpAsync, SyncUpAllPendingFixtureScorecardsAsync and SyncUpAllPendingAsync
 * gather flagged rows from SQLite and call the single-type methods in a fixed order, and fixture
 * member syncs share one semaphore so that only one runs at a time on an instance.
 */
using Microsoft.Maui.Storage;
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace CalraNex.Services
{
    /// <summary>
    /// Handles syncing local changes from SQLite to SQL Server
    /// </summary>
    public class DataSyncUpService : IDataSyncUpService
    {
        private ILoadingService _loadingService;
        private IConnectivityService _connectivityService;
        private readonly ICurrentSessionService _currentSessionService;
        /// <summary>
        /// The _sync* fields push rows to the remote server and report success as a bool. The
        /// _sqlite* fields read flagged rows from the local database and write the cleared flag
        /// back. The _sqlServer* fields call remote endpoints directly, as the fixture lookup,
        /// federation official and member role paths below do.
        /// </summary>
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_CurrentSeasonMemberService _syncCurrentSeasonMemberService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateLeagueMemberService _syncAffiliateLeagueMemberService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateLeagueService _syncAffiliateLeagueService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateAdminService _syncAffiliateAdminService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureMemberService _syncFixtureMemberService;
        private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
        private readonly WelvaDor.Data.Services.Sqlite.Interface.ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
        private readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;
        private readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;
        private readonly WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureMemberService _sqliteFixtureMemberService;
        private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FederationFixtureService _syncFederationFixtureService;
        private readonly ISqliteFederationFixtureService _sqliteFederationFixtureService;
        private readonly WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureGoalEventService _sqliteFixtureGoalEventService;
        private readonly WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyEventService _sqliteFixturePenaltyEventService;
        private readonly WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyCornerEventService _sqliteFixturePenaltyCornerEventService;
        private readonly WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureCardEventService _sqliteFixtureCardEventService;
        private readonly WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyStrokeEventService _sqliteFixturePenaltyStrokeEventService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureGoalEventService _syncFixtureGoalEventService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyEventService _syncFixturePenaltyEventService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyCornerEventService _syncFixturePenaltyCornerEventService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyStrokeEventService _syncFixturePenaltyStrokeEventService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureCardEventService _syncFixtureCardEventService;
        private readonly ISqliteFederationOfficialService _sqliteFederationOfficialService;
        private readonly WelvaDor.Data.Services.SqlServer.Interface.ISqlServerFederationOfficialService _sqlServerFederationOfficialService;
        private readonly WelvaDor.Data.Services.SqlServer.Interface.ISqlServerAdminRoleSyncService _sqlServerAdminRoleSyncService;
        private readonly WelvaDor.Data.Services.SqlServer.Interface.ISqlServerMemberRoleService _sqlServerMemberRoleService;
        private readonly ISqliteMemberRoleService _sqliteMemberRoleService;
        private readonly WelvaDor.Data.Services.Sqlite.Interface.ISqliteMemberOtpService _sqliteMemberOtpService;
        private readonly WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_MemberOtpService _syncMemberOtpService;
        private readonly WelvaDor.Data.Services.SqlServer.Interface.ISqlServerFederationFixtureService _sqlServerFederationFixtureService;

        // Serialises concurrent fixture member syncs to prevent duplicate rows
        // when two callers fire at the same time.
        private readonly SemaphoreSlim _fixtureMemberSyncLock = new(1, 1);

        /// <summary>
        /// Only assigns fields and calls no service, so building the instance does no I/O. The
        /// first network or database access happens inside the sync and count methods.
        /// </summary>
        public DataSyncUpService(
            IServiceProvider serviceProvider,
            ILoadingService loadingService,
            IConnectivityService connectivityService,
            ICurrentSessionService currentSessionService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_CurrentSeasonMemberService syncSqliteToSql_CurrentSeasonMemberService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateLeagueMemberService syncSqliteToSql_AffiliateLeagueMemberService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateLeagueService syncSqliteToSql_AffiliateLeagueService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateAdminService syncSqliteToSql_AffiliateAdminService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureMemberService syncSqliteToSql_FixtureMemberService,
            ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
            WelvaDor.Data.Services.Sqlite.Interface.ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
            ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
            ISqliteAffiliateAdminService sqliteAffiliateAdminService,
            WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureMemberService sqliteFixtureMemberService,
            WelvaDor.Data.Services.SqlServer.Interface.ISqlServerDatabaseUpdateService sqlServerDatabaseUpdateService,
            ISqliteDatabaseUpdateService sqliteDatabaseUpdateService,
            ISqliteEntityUpdateService sqliteEntityUpdateService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FederationFixtureService syncSqliteToSql_FederationFixtureService,
            ISqliteFederationFixtureService sqliteFederationFixtureService,
            WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureGoalEventService sqliteFixtureGoalEventService,
            WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyEventService sqliteFixturePenaltyEventService,
            WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyCornerEventService sqliteFixturePenaltyCornerEventService,
            WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureCardEventService sqliteFixtureCardEventService,
            WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyStrokeEventService sqliteFixturePenaltyStrokeEventService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureGoalEventService syncSqliteToSql_FixtureGoalEventService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyEventService syncSqliteToSql_FixturePenaltyEventService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyCornerEventService syncSqliteToSql_FixturePenaltyCornerEventService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyStrokeEventService syncSqliteToSql_FixturePenaltyStrokeEventService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureCardEventService syncSqliteToSql_FixtureCardEventService
,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FederationOfficialService syncSqliteToSql_FederationOfficialService,
            ISqliteFederationOfficialService sqliteFederationOfficialService,
            WelvaDor.Data.Services.SqlServer.Interface.ISqlServerFederationOfficialService sqlServerFederationOfficialService,
            WelvaDor.Data.Services.SqlServer.Interface.ISqlServerAdminRoleSyncService sqlServerAdminRoleSyncService,
            WelvaDor.Data.Services.SqlServer.Interface.ISqlServerMemberRoleService sqlServerMemberRoleService,
            ISqliteMemberRoleService sqliteMemberRoleService,
            WelvaDor.Data.Services.Sqlite.Interface.ISqliteMemberOtpService sqliteMemberOtpService,
            WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_MemberOtpService syncSqliteToSql_MemberOtpService,
            WelvaDor.Data.Services.SqlServer.Interface.ISqlServerFederationFixtureService sqlServerFederationFixtureService
            )
        {

            _loadingService = loadingService;
            _connectivityService = connectivityService;
            _currentSessionService = currentSessionService;
            _syncCurrentSeasonMemberService = syncSqliteToSql_CurrentSeasonMemberService;
            _syncAffiliateLeagueMemberService = syncSqliteToSql_AffiliateLeagueMemberService;
            _syncAffiliateLeagueService = syncSqliteToSql_AffiliateLeagueService;
            _syncAffiliateAdminService = syncSqliteToSql_AffiliateAdminService;
            _syncFixtureMemberService = syncSqliteToSql_FixtureMemberService;
            _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
            _sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
            _sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;
            _sqliteAffiliateAdminService = sqliteAffiliateAdminService;
            _sqliteFixtureMemberService = sqliteFixtureMemberService;
            _sqliteEntityUpdateService = sqliteEntityUpdateService;
            _syncFederationFixtureService = syncSqliteToSql_FederationFixtureService;
            _sqliteFederationFixtureService = sqliteFederationFixtureService;
            _sqliteFixtureGoalEventService = sqliteFixtureGoalEventService;
            _sqliteFixturePenaltyEventService = sqliteFixturePenaltyEventService;
            _sqliteFixturePenaltyCornerEventService = sqliteFixturePenaltyCornerEventService;
            _sqliteFixtureCardEventService = sqliteFixtureCardEventService;
            _sqliteFixturePenaltyStrokeEventService = sqliteFixturePenaltyStrokeEventService;
            _syncFixtureGoalEventService = syncSqliteToSql_FixtureGoalEventService;
            _syncFixturePenaltyEventService = syncSqliteToSql_FixturePenaltyEventService;
            _syncFixturePenaltyCornerEventService = syncSqliteToSql_FixturePenaltyCornerEventService;
            _syncFixturePenaltyStrokeEventService = syncSqliteToSql_FixturePenaltyStrokeEventService;
            _syncFixtureCardEventService = syncSqliteToSql_FixtureCardEventService;
            _sqliteFederationOfficialService = sqliteFederationOfficialService;
            _sqlServerFederationOfficialService = sqlServerFederationOfficialService;
            _sqlServerAdminRoleSyncService = sqlServerAdminRoleSyncService;
            _sqlServerMemberRoleService = sqlServerMemberRoleService;
            _sqliteMemberRoleService = sqliteMemberRoleService;
            _sqliteMemberOtpService = sqliteMemberOtpService;
            _syncMemberOtpService = syncSqliteToSql_MemberOtpService;
            _sqlServerFederationFixtureService = sqlServerFederationFixtureService;
        }

        public async Task RunSyncUpRoutineAsync(int calendarSeasonId, string userEmail, string userRole)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Sync up current season member edits performed while online.
        /// </summary>
        public async Task<bool> SyncUpMembersAsync(SqliteCurrentSeasonMember sqliteCurrentSeasonMember)
        {
            // The caller's object is changed in place. SyncRequired becomes false only after the
            // remote call returns true, and the row is then saved locally. If the server is
            // offline, the remote call returns false, or the remote call throws, the stored flag
            // stays set and the method returns false, so a later flag-based query offers the
            // member again.
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping sync.");
                    return false;
                }
                var success = await _syncCurrentSeasonMemberService.SyncUpCurrentSeasonMemberPersonalInfoAsync(sqliteCurrentSeasonMember);
                if (success)
                {
                    sqliteCurrentSeasonMember.SyncRequired = false;
                    await _sqliteCurrentSeasonMemberService.UpdateMemberAsync(sqliteCurrentSeasonMember);
                }
                return success;
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown. The caller sees only false and cannot tell an
                // offline server from an error.
                Console.WriteLine("Error occurred while syncing: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sync multiple members to remote server using a bulk endpoint.
        /// </summary>
        public async Task<bool> SyncUpMembersAsync(IList<SqliteCurrentSeasonMember> members)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping bulk sync.");
                    return false;
                }
                // All members go in one bulk request, so this method sees the result as all or
                // nothing. On true, every member in the list is cleared and saved one by one; on
                // false, none are touched. An empty list is still passed to the bulk service.
                var success = await _syncCurrentSeasonMemberService.SyncUpCurrentSeasonMembersBulkAsync(members);

                if (!success)
                {
                    Console.WriteLine("Bulk sync failed.");
                    return false;
                }

                if (success)
                {
                    // Local saves run one after another. If one throws part-way, earlier members
                    // stay cleared and later ones stay flagged, and the catch returns false even
                    // though the server accepted the whole batch.
                    foreach (var member in members)
                    {
                        member.SyncRequired = false;
                        await _sqliteCurrentSeasonMemberService.UpdateMemberAsync(member);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error occurred while bulk syncing: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sync up affiliate league members edits performed while online.
        /// </summary>
        public async Task<bool> SyncUpAffiliateLeagueMembersAsync(List<SqliteAffiliateLeagueMember> sqliteAffiliateLeagueMembers)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping bulk sync.");
                    return false;
                }
                // Same pattern as the bulk member push. Here the cleared rows are written back
                // through UpsertAffiliateLeagueMemberAsync rather than an update call, and the
                // flag is cleared on each row only after the bulk call returns true.
                var success = await _syncAffiliateLeagueMemberService.SyncUpAffiliateLeagueMembersBulkAsync(sqliteAffiliateLeagueMembers);
                if (success)
                {
                    foreach (var member in sqliteAffiliateLeagueMembers)
                    {
                        member.SyncRequired = false;
                        await _sqliteAffiliateLeagueMemberService.UpsertAffiliateLeagueMemberAsync(member);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error occurred while bulk syncing: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sync up affiliate leagues changes (league content, not membership).
        /// </summary>
        public async Task<bool> SyncUpAffiliateLeaguesAsync(List<SqliteAffiliateLeague> sqliteAffiliateLeagues)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping bulk sync.");
                    return false;
                }

                // Get logged in email from SecureStorage
                var loggedInEmail = await Microsoft.Maui.Storage.SecureStorage.GetAsync("LoggedInEmail") ?? string.Empty;
                // The league push is attributed to a member id found through the SecureStorage
                // email. A missing email becomes an empty string, and an email with no local
                // current season member gives 0; that value is passed to the bulk call as is.
                var loggedInMemberId = (await _sqliteCurrentSeasonMemberService.GetByEmailAsync(loggedInEmail))?.MemberId ?? 0;

                var success = await _syncAffiliateLeagueService.SyncUpAffiliateLeaguesBulkAsync(sqliteAffiliateLeagues, loggedInMemberId);
                if (success)
                {
                    foreach (var league in sqliteAffiliateLeagues)
                    {
                        league.SyncRequired = false;
                        // Only after the bulk call succeeds is the cleared flag persisted, through
                        // a dedicated sync-flag update rather than a full row update.
                        await _sqliteAffiliateLeagueService.UpdateAffiliateLeagueSyncRequiredAsync(league);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error occurred while bulk syncing: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds a badge count from four local sources scoped to the affiliates this device holds
        /// admin rows for: flagged admin rows, distinct flagged teams, flagged members of those
        /// teams, and flagged current season members. Example: 1 flagged admin, teams A and B
        /// flagged, 2 flagged members in A and none in B, and 3 flagged season members gives 1 + 2
        /// + 2 + 3 = 8. Any exception yields 0 rather than a partial sum.
        /// </summary>
        public async Task<int> GetPendingUpdateCountAsync()
        {
            try
            {
                // Get all affiliate admins first
                var sqliteAffiliateAdminsList = (await _sqliteAffiliateAdminService.GetSqliteAffiliateAdminsAsync()).ToList();
                // Duplicate affiliate ids are removed because one affiliate can have several admin
                // rows. This list is the filter passed to the team and current season member
                // queries below.
                var affiliateIds = sqliteAffiliateAdminsList.Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();

                // ── Admin-level counts ────────────────────────────────────────
                var adminCount = sqliteAffiliateAdminsList.Count(a => a.SyncRequired ?? false);

                // ── Team-level counts (one row per team, not per member) ──────
                var teamList = (await _sqliteAffiliateLeagueService
                    .GetSqliteAffiliateLeaguesSyncRequiredFromSqliteAsync(affiliateIds)
                    .ConfigureAwait(false))
                    // Deduplicate: if the junction has one row per member,
                    // counting raw rows inflates the badge (e.g. 2 members → 2).
                    .DistinctBy(t => t.AffiliateLeagueV1Id)
                    .ToList();
                var teamCount = teamList.Count;

                // ── Team member counts ────────────────────────────────────────
                var teamMemberCount = 0;
                // Team members are read with one query per flagged team, so this loop makes one
                // database round trip per team. A null result adds nothing to the count.
                foreach (var team in teamList)
                {
                    var members = await _sqliteAffiliateLeagueMemberService
                        .GetSqliteAffiliateLeagueMembersFromSqliteAsync(team.AffiliateLeagueV1Id)
                        .ConfigureAwait(false);
                    if (members != null)
                        teamMemberCount += members.Count(m => m.SyncRequired ?? false);
                }

                // ── Team admin (current season member) counts ─────────────────
                var memberCount = (await _sqliteCurrentSeasonMemberService
                    .GetSqliteCurrentSeasonMembersAsync(affiliateIds)
                    .ConfigureAwait(false))
                    .Count(m => m.SyncRequired ?? false);

                // The signed-in user's own record (My Profile), which "Sync & Sign Out" uploads, counts
                // too when it is not of an admin affiliate counted above.
                var ownMember = await _sqliteCurrentSeasonMemberService.GetByEmailAsync(await Microsoft.Maui.Storage.SecureStorage.GetAsync("auth_email") ?? string.Empty);
                // A null ownMember short-circuits the left side, so the null-forgiving access on
                // the right is only reached with a record. GetValueOrDefault turns a null
                // affiliate into 0. Example: admins cover affiliates 10 and 11; a flagged own
                // record at affiliate 12 adds 1, while one at affiliate 10 was already counted in
                // memberCount. The email is read from the auth_email key, not the LoggedInEmail
                // key used when pushing leagues.
                if ((ownMember?.SyncRequired ?? false) && !affiliateIds.Contains(ownMember!.AssociationFederationAffiliateId.GetValueOrDefault()))
                    memberCount++;

                // A row can add to more than one term only if the SQLite services return it from
                // more than one of the queries above. The four terms come from different tables
                // and are summed with no cross-check.
                return adminCount + teamCount + teamMemberCount + memberCount;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error getting pending update count: {ex.Message}");
                return 0;
            }
        }

        /// <summary>
        /// Sync up fixture members (officials and players) to remote server.
        /// </summary>
        public async Task<bool> SyncUpFixtureMembersAsync(List<SqliteFixtureMember> fixtureMembers)
        {
            // Serialise fixture member syncs — concurrent callers can push the same rows
            // to the remote server twice before either call's mark-as-synced commits.
            await _fixtureMemberSyncLock.WaitAsync().ConfigureAwait(false);
            // The lock is taken before the try, so the finally releases it on every path that
            // entered the try, including the offline return and any exception. If WaitAsync itself
            // threw, the try is never entered and Release does not run, which keeps the semaphore
            // count at one.
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping fixture member sync.");
                    return false;
                }
                // ── Delete pass ──────────────────────────────────────────────────
                // Re-read from SQLite to get the current state of any deferred-delete rows.
                var deleteSourceMembers = await _sqliteFixtureMemberService.GetDeletedSyncRequiredAsync();
                // The delete pass runs before the upsert pass, so a player removed and added again
                // keeps the row sent below. Its result does not affect the returned value.
                var deletedMembers = deleteSourceMembers.ToList();

                // The delete pass works on every locally flagged deleted row, not only on rows in
                // the caller's list. When the server confirms, the rows are removed from SQLite by
                // FixtureMemberId. When it does not, they stay and are offered again on the next
                // call.
                if (deletedMembers.Count > 0)
                {
                    var deleteSuccess = await _syncFixtureMemberService.DeleteFixtureMembersFromServerAsync(deletedMembers).ConfigureAwait(false);

                    if (deleteSuccess)
                    {
                        foreach (var member in deletedMembers)
                            await _sqliteFixtureMemberService.DeleteAsync(member.FixtureMemberId).ConfigureAwait(false);
                    }
                }

                // ── Upsert pass ──────────────────────────────────────────────────
                // Re-read from SQLite so we work with the live state; rows no longer
                // flagged for sync since the caller loaded its snapshot will not appear here.
                var upsertSourceMembers = await _sqliteFixtureMemberService
                    .GetFixtureMembersSyncRequiredAsync().ConfigureAwait(false);

                // Re-filter to only IDs the caller gave us that are still flagged for sync.
                var stillRequiredIds = upsertSourceMembers
                    .Select(f => f.FixtureMemberId)
                    .ToHashSet();
                // Example: the caller passes ids 1, 2 and 3, and SQLite now flags 2, 3 and 4, so
                // stillPending is 2 and 3. Row 1 was cleared after the caller's snapshot and is
                // skipped. Row 4 is not sent because the caller did not include it. The caller's
                // objects, not the fresh reads, are what get sent.
                var stillPending = fixtureMembers
                    .Where(m => stillRequiredIds.Contains(m.FixtureMemberId))
                    .ToList();

                bool isSuccess = true; // no upserts needed = trivially successful

                if (stillPending.Count > 0)
                {
                    // Group by FederationFixtureId to sync each fixture separately
                    var fixtureIds = stillPending.Select(m => m.FederationFixtureId).Distinct().ToList();

                    foreach (var federationFixtureId in fixtureIds)
                    {
                        // A fixture missing locally is skipped with continue. Its members stay
                        // flagged and isSuccess keeps its earlier value, so a run where every
                        // fixture is skipped still returns true.
                        var sqliteFederationFixture = await _sqliteFederationFixtureService.GetFixtureByIdAsync(federationFixtureId);
                        if (sqliteFederationFixture == null) continue;

                        var lookupDto = new FederationFixtureLookupDto
                        {
                            FixtureDateTime = sqliteFederationFixture.FixtureDateTime,
                            AffiliateLeagueId_Home = sqliteFederationFixture.AffiliateLeagueId_Home,
                            AffiliateLeagueId_Away = sqliteFederationFixture.AffiliateLeagueId_Away
                        };

                        // The remote fixture is looked up by kick-off time and the home and away
                        // league ids, and its id then replaces the local one on each member.
                        // Example: local fixture 7 matches remote fixture 42, so the members are
                        // sent with FederationFixtureId 42; if the lookup returns null, they keep
                        // 7. The change is made on the caller's objects in memory.
                        var remoteFederationFixture = await _sqlServerFederationFixtureService.GetSqlServerFederationFixtureFromApiAsync(lookupDto).ConfigureAwait(false);
                        var thisIdMembers = stillPending.Where(m => m.FederationFixtureId == federationFixtureId).ToList();
                        thisIdMembers.ForEach(m => m.FederationFixtureId = remoteFederationFixture?.FederationFixtureId ?? federationFixtureId);

                        // Each fixture's members go in their own bulk call, and a true result
                        // clears exactly those member ids in SQLite before the next fixture is
                        // tried. If a later fixture fails, the earlier fixtures' members are
                        // already cleared and the method returns false.
                        isSuccess = await _syncFixtureMemberService.SyncUpFixtureMembersBulkAsync(thisIdMembers);
                        if (!isSuccess)
                        {
                            Console.WriteLine($"Failed to sync fixture members for FederationFixtureId {federationFixtureId}");
                            // Fixtures after the failed one are not attempted on this run.
                            break;
                        }

                        if (isSuccess)
                        {
                            await _sqliteFixtureMemberService.ResetSyncRequired(thisIdMembers.Select(m => m.FixtureMemberId).ToHashSet()).ConfigureAwait(false);
                        }
                    }
                }

                // isSuccess reflects the last fixture attempted. It is true when every fixture
                // sent succeeded or none were sent, and false when the loop broke on a failure.
                return isSuccess;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error syncing fixture members: " + e.Message);
                return false;
            }
            finally
            {
                _fixtureMemberSyncLock.Release();
            }
        }

        /// <summary>
        /// Sync all pending affiliate admin changes: current season members,
        /// affiliate league members and affiliate leagues.
        /// </summary>
        public async Task<bool> RunAffiliateAdminSyncUpAsync()
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    return false;
                }
                // The loading indicator appears only after the server check passes. Hide in the
                // finally still runs on every exit, including the offline return that happens
                // before Show is called.
                _loadingService.Show("Syncing local changes to server...");
                // ── Guard: refuse to sync-up with an invalid CalendarSeasonId. Writing record with a
                //    wrong season ID would push members into the wrong season.
                //    Better to abort and leave flags set so they sync correctly later.
                // At start the session is not loaded yet; it reads the season from SQLite.
                if (_currentSessionService.CurrentCalendarSeasonId == 0)
                    await _currentSessionService.LoadAsync();
                // Example: if the session starts with season 0, LoadAsync fills it in. If it still
                // reads 0 or less afterwards, the method returns false before any rows are read,
                // and every flag stays set.
                int currentSeasonId = _currentSessionService.CurrentCalendarSeasonId;
                if (currentSeasonId <= 0)
                {
                    Console.WriteLine("[RunAffiliateAdminSyncUpAsync] No valid CurrentCalendarSeasonId. Aborting sync-up to avoid wrong-season uploads.");
                    return false;
                }

                // Get all affiliate admins
                var sqliteAffiliateAdminsList = (await _sqliteAffiliateAdminService.GetSqliteAffiliateAdminsAsync()).ToList();
                var affiliateIds = sqliteAffiliateAdminsList.Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();

                var sqliteAffiliateTeamsList = await _sqliteAffiliateLeagueService.GetSqliteAffiliateLeaguesSyncRequiredFromSqliteAsync(affiliateIds).ConfigureAwait(false);
                // Teams are deduplicated by AffiliateLeagueV1Id, the same way
                // GetPendingUpdateCountAsync counts them, so each team is pushed once.
                var affiliateTeams = sqliteAffiliateTeamsList.DistinctBy(t => t.AffiliateLeagueV1Id).ToList();

                // Unlike the per-team loop in GetPendingUpdateCountAsync, team members come from a
                // single query, and the admin and sync filtering is left to the SQLite service.
                var sqliteTeamMembersList = await _sqliteAffiliateLeagueMemberService.GetSqliteAffiliateLeagueMembersByAffiliateAdminSyncRequiredAsync().ConfigureAwait(false);

                // Each row with a non-positive CalendarSeasonId is given the current season in
                // place while ToList enumerates. Then one row is kept per member, team and season:
                // the one with the latest AffiliateLeagueMemberDateFrom, with a null date sorting
                // as earliest and ties going to the larger AffiliateLeagueMemberV1Id. Example:
                // current season 3, and member 5 on team 9 has a season-0 row dated March and a
                // season-3 row dated May; both become season 3 and only the May row is pushed.
                // Dropped rows are not cleared.
                var pendingTeamMembers = sqliteTeamMembersList
                    .Select(m =>
                    {
                        if (m.CalendarSeasonId <= 0)
                        {
                            m.CalendarSeasonId = currentSeasonId;
                        }
                        return m;
                    })
                    .GroupBy(m => new { m.AffiliateMemberV1Id, m.AffiliateLeagueV1Id, m.CalendarSeasonId })
                    .Select(g => g.OrderByDescending(x => x.AffiliateLeagueMemberDateFrom ?? DateTime.MinValue)
                                  .ThenByDescending(x => x.AffiliateLeagueMemberV1Id)
                                  .First())
                    .ToList();

                // Every current season member of the admin affiliates is loaded, and the
                // SyncRequired filter is applied in memory.
                var pendingAffiliateMembers = (await _sqliteCurrentSeasonMemberService.GetSqliteCurrentSeasonMembersAsync(affiliateIds).ConfigureAwait(false))
                    .Where(m => m.SyncRequired ?? false)
                    .ToList();

                // Members, then team members, then teams are pushed in this order, each with its
                // own connectivity check and error handling. Their boolean results are not read
                // here, so a true return means the three calls ran; it does not say that each one
                // succeeded.
                await SyncUpMembersAsync(pendingAffiliateMembers);
                await SyncUpAffiliateLeagueMembersAsync(pendingTeamMembers);
                await SyncUpAffiliateLeaguesAsync(affiliateTeams);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[RunAffiliateAdminSyncAsync] Error: {ex.Message}");
                return false;
            }
            finally
            {
                _loadingService.Hide();
            }
        }

        /// <summary>
        /// Sync up federation fixtures to remote server.
        /// </summary>
        public async Task<bool> SyncUpFederationFixturesAsync(List<SqliteFederationFixture> fixtures)
        {
            // fixtures.Count is read before the try, so a null list throws to the caller instead
            // of being logged.
            System.Console.WriteLine($"[SyncUpFederationFixturesAsync] Called with {fixtures.Count} fixture(s). CachedIsOnline={_connectivityService.IsOnline}");
            try
            {
                // Use the cached connectivity value first.
                bool isServerConnected = _connectivityService.IsOnline;
                System.Console.WriteLine($"[SyncUpFederationFixturesAsync] IsOnline (cached) = {isServerConnected}");
                // The cached IsOnline flag is checked first, and the live IsServerOnlineAsync
                // check runs only when that flag says offline. A stale true therefore skips the
                // live check, and a stale false costs one extra call.
                if (!isServerConnected)
                {
                    // Cached value says offline — run one live check for accuracy.
                    System.Console.WriteLine("[SyncUpFederationFixturesAsync] Cached offline — attempting a live connectivity check...");
                    isServerConnected = await _connectivityService.IsServerOnlineAsync();
                    System.Console.WriteLine($"[SyncUpFederationFixturesAsync] Live check result = {isServerConnected}");
                }
                if (!isServerConnected)
                {
                    System.Console.WriteLine("[SyncUpFederationFixturesAsync] Server confirmed offline. Skipping federation fixture sync.");
                    return false;
                }

                // An empty list returns true, but only after connectivity is confirmed, so an
                // offline device reports false even when there is nothing to send.
                if (fixtures.Count == 0)
                {
                    return true;
                }

                System.Console.WriteLine("[SyncUpFederationFixturesAsync] Calling SyncUpFederationFixturesBulkAsync...");
                var success = await _syncFederationFixtureService.SyncUpFederationFixturesBulkAsync(fixtures);
                System.Console.WriteLine($"[SyncUpFederationFixturesAsync] SyncUpFederationFixturesBulkAsync returned {success}");

                if (success)
                {
                    // Each fixture is cleared and saved through UpdateAsync only after the whole
                    // batch succeeds. A failure part-way through this loop sends control to the
                    // catch with the later fixtures still flagged.
                    foreach (var fixture in fixtures)
                    {
                        fixture.SyncRequired = false;
                        await _sqliteFederationFixtureService.UpdateAsync(fixture);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("[SyncUpFederationFixturesAsync] Exception: " + e.GetType().Name + " - " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Sync up affiliate admins to remote Server.
        /// </summary>
        public async Task<bool> SyncUpAffiliateAdminsAsync(List<SqliteAffiliateAdmin> sqliteAffiliateAdmins)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping bulk sync.");
                    return false;
                }
                // Admins go in one batch. On success, each admin is cleared in memory and its sync
                // flag is then reset in SQLite through ResetAffiliateAdminSyncUpAsync.
                var success = await _syncAffiliateAdminService.SyncUpAffiliateAdminsBulkAsync(sqliteAffiliateAdmins);

                if (success)
                {
                    foreach (var admin in sqliteAffiliateAdmins)
                    {
                        admin.SyncRequired = false;
                        await _sqliteAffiliateAdminService.ResetAffiliateAdminSyncUpAsync(admin).ConfigureAwait(false);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error occurred while bulk syncing: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Delete affiliate admin from remote server.
        /// </summary>
        public async Task<bool> DeleteAffiliateAdminAsync(int associationFederationAffiliateId, int affiliateMemberV1Id, int calendarSeasonId)
        {
            // A direct pass-through with no connectivity check and no try/catch. Any exception
            // from the sync service reaches the caller, and no local row is changed here.
            return await _syncAffiliateAdminService.DeleteAffiliateAdminAsync(associationFederationAffiliateId, affiliateMemberV1Id, calendarSeasonId);
        }

        public async Task<bool> SyncUpFixtureGoalEventsAsync(List<SqliteFixtureGoalEvent> goalEvents)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping fixture goal event sync.");
                    return false;
                }

                // An empty list returns true only after the server check has passed.
                if (goalEvents.Count == 0) return true;

                bool success = true;

                // Only an Action exactly equal to "Delete", compared case-sensitively, goes to the
                // delete batch. Any other value, including null, goes to the upsert batch.
                var toUpsert = goalEvents.Where(e => (e.Action != "Delete")).ToList();
                var toDelete = goalEvents.Where(e => e.Action == "Delete").ToList();

                if (toUpsert.Count > 0)
                {
                    success = await _syncFixtureGoalEventService.SyncUpFixtureGoalEventsBulkAsync(toUpsert).ConfigureAwait(false);
                    if (success)
                    {
                        foreach (var evt in toUpsert)
                        {
                            evt.SyncRequired = false;
                            await _sqliteFixtureGoalEventService.UpdateAsync(evt).ConfigureAwait(false);
                        }
                    }
                }

                // The delete batch is sent even when the upsert batch failed, so one run can make
                // partial progress. success is true only when every batch that was sent succeeded.
                // Example: a failed upsert and a successful delete give false, with the deleted
                // rows already gone from SQLite and the upsert rows still flagged.
                if (toDelete.Count > 0)
                {
                    var deleteSuccess = await _syncFixtureGoalEventService.DeleteFixtureGoalEventsFromServerAsync(toDelete).ConfigureAwait(false);
                    if (deleteSuccess)
                    {
                        // Confirmed deletes are removed from SQLite by FixtureGoalEventId rather
                        // than cleared. A failed delete keeps its rows, so the next flagged read
                        // offers them again.
                        foreach (var evt in toDelete)
                            await _sqliteFixtureGoalEventService.DeleteAsync(evt.FixtureGoalEventId).ConfigureAwait(false);
                    }
                    else
                    {
                        success = false;
                    }
                }

                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error syncing fixture goal events: " + e.Message);
                return false;
            }
        }

        public async Task<bool> SyncUpFixturePenaltyEventsAsync(List<SqliteFixturePenaltyEvent> penaltyEvents)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping fixture penalty event sync.");
                    return false;
                }

                if (penaltyEvents.Count == 0) return true;

                // Penalty events have no separate delete path. Every row goes to one bulk call,
                // and all are cleared and saved together only when that call succeeds.
                var success = await _syncFixturePenaltyEventService.SyncUpFixturePenaltyEventsBulkAsync(penaltyEvents).ConfigureAwait(false);
                if (success)
                {
                    foreach (var evt in penaltyEvents)
                    {
                        evt.SyncRequired = false;
                        await _sqliteFixturePenaltyEventService.UpdateAsync(evt).ConfigureAwait(false);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error syncing fixture penalty events: " + e.Message);
                return false;
            }
        }

        public async Task<bool> SyncUpFixturePenaltyCornerEventsAsync(List<SqliteFixturePenaltyCornerEvent> penaltyCornerEvents)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping fixture penalty corner event sync.");
                    return false;
                }

                if (penaltyCornerEvents.Count == 0) return true;

                // Corners follow the same single-batch pattern as penalty events. A failure leaves
                // every row in the list flagged.
                var success = await _syncFixturePenaltyCornerEventService.SyncUpFixturePenaltyCornerEventsBulkAsync(penaltyCornerEvents).ConfigureAwait(false);
                if (success)
                {
                    foreach (var evt in penaltyCornerEvents)
                    {
                        evt.SyncRequired = false;
                        await _sqliteFixturePenaltyCornerEventService.UpdateAsync(evt).ConfigureAwait(false);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error syncing fixture penalty corner events: " + e.Message);
                return false;
            }
        }

        public async Task<bool> SyncUpFixtureCardEventsAsync(List<SqliteFixtureCardEvent> pending)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping fixture card event sync.");
                    return false;
                }

                if (pending.Count == 0) return true;

                bool success = true;

                // Split server-side deletes from upserts.
                var toUpsert = pending.Where(e => e.Action != "Delete").ToList();
                var toDelete = pending.Where(e => e.Action == "Delete").ToList();

                // Card events use the same split as goal events. Upserts go first, then deletes;
                // the delete batch is still sent after an upsert failure, and success drops to
                // false if either batch fails.
                if (toUpsert.Count > 0)
                {
                    success = await _syncFixtureCardEventService.SyncUpFixtureCardEventsBulkAsync(toUpsert).ConfigureAwait(false);
                    if (success)
                    {
                        foreach (var evt in toUpsert)
                        {
                            evt.SyncRequired = false;
                            await _sqliteFixtureCardEventService.UpdateAsync(evt).ConfigureAwait(false);
                        }
                    }
                }

                if (toDelete.Count > 0)
                {
                    var deleteSuccess = await _syncFixtureCardEventService.DeleteFixtureCardEventsFromServerAsync(toDelete).ConfigureAwait(false);
                    if (deleteSuccess)
                    {
                        // Confirmed card deletes are removed from SQLite by FixtureCardEventId,
                        // and unconfirmed ones stay for the next run.
                        foreach (var evt in toDelete)
                            await _sqliteFixtureCardEventService.DeleteAsync(evt.FixtureCardEventId).ConfigureAwait(false);
                    }
                    else
                    {
                        success = false;
                    }
                }

                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error syncing fixture card events: " + e.Message);
                return false;
            }
        }

        public async Task<bool> SyncUpFixturePenaltyStrokeEventsAsync(List<SqliteFixturePenaltyStrokeEvent> penaltyStrokeEvents)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("Server is offline. Skipping fixture penalty stroke event sync.");
                    return false;
                }

                if (penaltyStrokeEvents.Count == 0) return true;

                // Strokes are sent as one batch with no delete split. Each row is cleared and
                // saved only after the whole batch succeeds.
                var success = await _syncFixturePenaltyStrokeEventService.SyncUpFixturePenaltyStrokeEventsBulkAsync(penaltyStrokeEvents).ConfigureAwait(false);
                if (success)
                {
                    foreach (var evt in penaltyStrokeEvents)
                    {
                        evt.SyncRequired = false;
                        await _sqliteFixturePenaltyStrokeEventService.UpdateAsync(evt).ConfigureAwait(false);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error syncing fixture penalty stroke events: " + e.Message);
                return false;
            }
        }

        public async Task<int> GetPendingFixtureScorecardSyncCountAsync(int federationFixtureId)
        {
            try
            {
                // Each service returns flagged rows across every fixture, and the filter to this
                // fixture happens in memory. The count covers goals, corners, cards and strokes,
                // the same four types SyncUpAllPendingFixtureScorecardsAsync pushes. Example: 2
                // goals, 0 corners, 1 card and 1 stroke flagged for this fixture gives 4. Any
                // exception returns 0.
                var goals = (await _sqliteFixtureGoalEventService.GetFixtureGoalEventsSyncRequiredAsync()).Count(e => e.FederationFixtureId == federationFixtureId);
                var penaltyCorners = (await _sqliteFixturePenaltyCornerEventService.GetFixturePenaltyCornerEventsSyncRequiredAsync()).Count(e => e.FederationFixtureId == federationFixtureId);
                var cards = (await _sqliteFixtureCardEventService.GetFixtureCardEventsSyncRequiredAsync()).Count(e => e.FederationFixtureId == federationFixtureId);
                var penaltyStrokes = (await _sqliteFixturePenaltyStrokeEventService.GetFixturePenaltyStrokeEventsSyncRequiredAsync()).Count(e => e.FederationFixtureId == federationFixtureId);
                return goals + penaltyCorners + cards + penaltyStrokes;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GetPendingFixtureScorecardSyncCountAsync] Error: {ex.Message}");
                return 0;
            }
        }

        public async Task<bool> SyncUpAllPendingFixtureScorecardsAsync(int federationFixtureId)
        {
            try
            {
                // Flagged rows of all four types are loaded for this fixture before any push
                // starts. Rows flagged while the pushes run are left for a later call.
                var goalEvents = (await _sqliteFixtureGoalEventService.GetFixtureGoalEventsSyncRequiredAsync())
                    .Where(e => e.FederationFixtureId == federationFixtureId)
                    .ToList();

                var penaltyCornerEvents = (await _sqliteFixturePenaltyCornerEventService.GetFixturePenaltyCornerEventsSyncRequiredAsync())
                    .Where(e => e.FederationFixtureId == federationFixtureId)
                    .ToList();

                var cardEvents = (await _sqliteFixtureCardEventService.GetFixtureCardEventsSyncRequiredAsync())
                    .Where(e => e.FederationFixtureId == federationFixtureId)
                    .ToList();

                var penaltyStrokeEvents = (await _sqliteFixturePenaltyStrokeEventService.GetFixturePenaltyStrokeEventsSyncRequiredAsync())
                    .Where(e => e.FederationFixtureId == federationFixtureId)
                    .ToList();

                // FIFO order: goals → penalty corners → cards → penalty strokes
                bool allSuccess = true;

                // The non-short-circuiting & still evaluates its right side when allSuccess is
                // already false, so a failed goal push does not stop corners, cards or strokes
                // from being tried. A type with no rows is skipped and counts as success, and each
                // call runs its own connectivity check.
                if (goalEvents.Count > 0)
                    allSuccess = allSuccess & await SyncUpFixtureGoalEventsAsync(goalEvents);

                if (penaltyCornerEvents.Count > 0)
                    allSuccess = allSuccess & await SyncUpFixturePenaltyCornerEventsAsync(penaltyCornerEvents);

                if (cardEvents.Count > 0)
                    allSuccess = allSuccess & await SyncUpFixtureCardEventsAsync(cardEvents);

                if (penaltyStrokeEvents.Count > 0)
                    allSuccess = allSuccess & await SyncUpFixturePenaltyStrokeEventsAsync(penaltyStrokeEvents);

                return allSuccess;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[SyncUpAllPendingFixtureScorecardsAsync] Error: {ex.Message}");
                return false;
            }
        }

        public async Task<bool> SyncUpAllPendingAsync()
        {
            try
            {
                // The cached flag is tried first, and the live check runs only when that flag is
                // false, the same pattern SyncUpMemberOtpAsync uses.
                bool isServerConnected = _connectivityService.IsOnline || await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("[SyncUpAllPendingAsync] Server offline — skipping.");
                    return false;
                }

                // ── Step 1: Read the change queue ─────────────────────────────────────────
                // Flag-based queries return ALL rows that have SyncRequired = true.
                // By consulting SqliteEntityUpdate first we know exactly which entity types were
                // saved since the last successful sync, so we only load what actually changed.
                var allQueued = await _sqliteEntityUpdateService.GetSqliteEntityUpdatesAsync();
                // Queue rows already marked successful, or with no EntityUpdated value, are
                // ignored. pendingTypes compares names ignoring case, so a queue row whose name
                // differs only in case still enables the matching block below.
                var queuedUpdates = allQueued
                    .Where(u => !u.IsSyncToSqlServerSuccess.GetValueOrDefault() && u.EntityUpdated != null)
                    .ToList();

                var pendingTypes = queuedUpdates
                    .Select(u => u.EntityUpdated)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                // Deletes the matching queue rows after a confirmed successful sync for that type.
                async Task DrainQueueAsync(string entityType)
                {
                    // Draining matches EntityUpdated with ==, which is case-sensitive. Only queue
                    // rows whose stored name equals the given string exactly are deleted, and only
                    // rows from the snapshot taken at the start of this call.
                    foreach (var qu in queuedUpdates.Where(u => u.EntityUpdated == entityType))
                        await _sqliteEntityUpdateService.DeleteAsync(qu.SqliteEntityUpdateId);
                }

                // Every type block follows one rule. If the queue names the type, read every
                // flagged row of that type (not only the queued ones) and push them. Fold the
                // result into allSucceeded, and drain that type's queue rows only on success. A
                // queued type with no flagged rows keeps its queue rows.
                bool allSucceeded = true;

                // ── Scorecard entities (highest priority) ─────────────────────────────────
                if (pendingTypes.Contains(nameof(SqliteFederationFixture)))
                {
                    var pending = (await _sqliteFederationFixtureService.GetFixturesSyncRequiredAsync()).ToList();
                    if (pending.Count > 0)
                    {
                        // Fixtures are pushed before fixture members. The member push then looks
                        // up remote fixtures by date and home and away league ids.
                        var r = await SyncUpFederationFixturesAsync(pending);
                        allSucceeded &= r;
                        if (r) await DrainQueueAsync(nameof(SqliteFederationFixture));
                    }
                }

                if (pendingTypes.Contains(nameof(SqliteFixtureMember)))
                {
                    var pending = (await _sqliteFixtureMemberService.GetFixtureMembersSyncRequiredAsync()).ToList();
                    if (pending.Count > 0)
                    {
                        // The full flagged list is passed in, so the caller filter inside
                        // SyncUpFixtureMembersAsync keeps all of it. If another fixture member
                        // sync holds the lock, this call waits for it.
                        var r = await SyncUpFixtureMembersAsync(pending);
                        allSucceeded &= r;
                        if (r) await DrainQueueAsync(nameof(SqliteFixtureMember));
                    }
                }

                // The goal, corner and card queue keys are string literals rather than nameof.
                // They must match exactly the EntityUpdated text stored for those events, while
                // the fixture, fixture member, stroke and official blocks use the class names.
                if (pendingTypes.Contains("SqliteFixtureGoalEvents"))
                {
                    var pending = (await _sqliteFixtureGoalEventService.GetFixtureGoalEventsSyncRequiredAsync()).ToList();
                    if (pending.Count > 0)
                    {
                        var r = await SyncUpFixtureGoalEventsAsync(pending);
                        allSucceeded &= r;
                        if (r) await DrainQueueAsync("SqliteFixtureGoalEvents");
                    }
                }

                if (pendingTypes.Contains("FixturePenaltyCornerEvents"))
                {
                    var pending = (await _sqliteFixturePenaltyCornerEventService.GetFixturePenaltyCornerEventsSyncRequiredAsync()).ToList();
                    if (pending.Count > 0)
                    {
                        var r = await SyncUpFixturePenaltyCornerEventsAsync(pending);
                        allSucceeded &= r;
                        if (r) await DrainQueueAsync("FixturePenaltyCornerEvents");
                    }
                }

                if (pendingTypes.Contains("FixtureCardEvents"))
                {
                    var pending = (await _sqliteFixtureCardEventService.GetFixtureCardEventsSyncRequiredAsync()).ToList();
                    if (pending.Count > 0)
                    {
                        var r = await SyncUpFixtureCardEventsAsync(pending);
                        allSucceeded &= r;
                        if (r) await DrainQueueAsync("FixtureCardEvents");
                    }
                }

                if (pendingTypes.Contains(nameof(SqliteFixturePenaltyStrokeEvent)))
                {
                    var pending = (await _sqliteFixturePenaltyStrokeEventService.GetFixturePenaltyStrokeEventsSyncRequiredAsync()).ToList();
                    if (pending.Count > 0)
                    {
                        var r = await SyncUpFixturePenaltyStrokeEventsAsync(pending);
                        allSucceeded &= r;
                        if (r) await DrainQueueAsync(nameof(SqliteFixturePenaltyStrokeEvent));
                    }
                }

                // ── Membership / administration entities ──────────────────────────────────
                if (pendingTypes.Contains(nameof(SqliteFederationOfficial)))
                {
                    var pending = (await _sqliteFederationOfficialService.GetOfficialsSyncRequiredAsync()).ToList();
                    if (pending.Count > 0)
                    {
                        // Officials are pushed one at a time inside
                        // SyncUpFederationOfficialsAsync. A true result here means every official
                        // in the list succeeded.
                        var r = await SyncUpFederationOfficialsAsync(pending);
                        allSucceeded &= r;
                        if (r) await DrainQueueAsync(nameof(SqliteFederationOfficial));
                    }
                }

                Console.WriteLine($"[SyncUpAllPendingAsync] Completed. AllSucceeded={allSucceeded}");
                return allSucceeded;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[SyncUpAllPendingAsync] Error: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sync up federation officials to remote server.
        /// Deletes or upserts each official remotely and assigns Umpire / TechTable roles.
        /// </summary>
        public async Task<bool> SyncUpFederationOfficialsAsync(List<SqliteFederationOfficial> officials)
        {
            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("[FederationOfficialSync] Server is offline. Skipping sync.");
                    return false;
                }

                if (officials.Count == 0) return true;

                // Officials are handled one by one rather than in a batch, so a failed remote call
                // for one official does not stop the rest. allSucceeded turns false for any failed
                // delete or upsert, and that official stays flagged. An exception, though, ends
                // the loop through the catch, leaving later officials untouched.
                bool allSucceeded = true;

                foreach (var official in officials)
                {
                    // Rows marked IsDelete take only the delete path and skip the upsert through
                    // continue. The remote delete runs first. Only when it succeeds are the Umpire
                    // and TechTable roles removed (when MemberId is positive) and the flag
                    // cleared. The local row is kept and updated, not deleted.
                    if (official.IsDelete == true)
                    {
                        // ── Remote-first delete to keep Sql* in sync with what we delete locally ──
                        var deleteDto = new FederationOfficialDto
                        {
                            FederationOfficialId = official.FederationOfficialId,
                            AssociationFederationId = official.AssociationFederationId,
                            MemberId = official.MemberId,
                            CalendarSeasonId = official.CalendarSeasonId,
                            OfficialTypeId = official.OfficialTypeId,
                            IsUmpire = official.IsUmpire,
                            IsTechTable = official.IsTechTable
                        };

                        var deleteSuccess = await _sqlServerFederationOfficialService.DeleteOfficialFromRemoteAsync(deleteDto).ConfigureAwait(false);
                        if (deleteSuccess)
                        {
                            if (official.MemberId is > 0)
                            {
                                if (official.IsUmpire == true)
                                    await _sqlServerMemberRoleService.DeleteUmpireMemberRoleAsync(official.MemberId!.Value).ConfigureAwait(false);
                                if (official.IsTechTable == true)
                                    await _sqlServerMemberRoleService.DeleteTechTableMemberRoleAsync(official.MemberId!.Value).ConfigureAwait(false);
                            }

                            official.SyncRequired = false;
                            await _sqliteFederationOfficialService.UpdateSqliteFederationOfficialAsync(official).ConfigureAwait(false);
                            Console.WriteLine($"[FederationOfficialSync] Remote deleted FederationOfficialId={official.FederationOfficialId}.");
                        }
                        else
                        {
                            allSucceeded = false;
                            Console.WriteLine($"[FederationOfficialSync] Remote delete failed for FederationOfficialId={official.FederationOfficialId} — will retry on next sync.");
                        }
                        continue;
                    }

                    // ── Resolve MemberId from FederationMemberV1Id when missing ──
                    var memberId = official.MemberId;
                    // A null or zero MemberId is looked up by FederationMemberV1Id among the local
                    // current season members. The resolved value is used in the DTO and the role
                    // calls but is not written back to the local official.
                    if (memberId is null or 0)
                    {
                        memberId = await _sqliteCurrentSeasonMemberService.GetByFederationMemberV1IdAsync(official.FederationMemberV1Id).ConfigureAwait(false);
                    }
                    // A non-positive FederationOfficialId or FederationMemberV1Id is sent as null.
                    // Example: a new local official with FederationOfficialId 0 goes out with a
                    // null id.
                    var dto = new FederationOfficialDto
                    {
                        FederationOfficialId = official.FederationOfficialId > 0 ? official.FederationOfficialId : null,
                        FederationMemberV1Id = official.FederationMemberV1Id > 0 ? official.FederationMemberV1Id : null,
                        AssociationFederationId = official.AssociationFederationId,
                        MemberId = memberId,
                        CalendarSeasonId = official.CalendarSeasonId,
                        OfficialTypeId = official.OfficialTypeId,
                        IsUmpire = official.IsUmpire,
                        IsTechTable = official.IsTechTable
                    };
                    var success = await _sqlServerFederationOfficialService.UpsertOfficialToRemoteAsync(dto).ConfigureAwait(false);

                    if (success)
                    {
                        // ── MemberRoleV1: assign permanent role for Umpire / TechTable ──
                        if (official.IsUmpire == true || official.IsTechTable == true)
                        {
                            // Roles are written only with a positive member id and a non-blank
                            // email. Otherwise the official is still cleared after a successful
                            // upsert, with no role change. For Umpire, SyncRoleAsync and
                            // UpsertMemberRoleAsync are both called with the same role id; for
                            // TechTable, only UpsertMemberRoleAsync is called. A role call that
                            // throws goes to the catch, and the current official stays flagged.
                            if (memberId is > 0 && !string.IsNullOrWhiteSpace(official.MemberEmail))
                            {
                                if (official.IsUmpire == true)
                                {
                                    await _sqlServerAdminRoleSyncService.SyncRoleAsync(
                                        memberId.Value,
                                        official.MemberEmail,
                                        "637B527B-2E04-4798-8D48-7D78F38138A5").ConfigureAwait(false);

                                    await _sqlServerMemberRoleService.UpsertMemberRoleAsync(new SqliteMemberRole
                                    {
                                        MemberId = memberId.Value,
                                        RoleId = "637B527B-2E04-4798-8D48-7D78F38138A5",
                                        RoleName = "Umpire",
                                        MemberCode = string.Empty,
                                        MemberName = official.MemberName ?? string.Empty,
                                        MemberSurname = official.MemberSurname ?? string.Empty,
                                        MemberEmail = official.MemberEmail
                                    }).ConfigureAwait(false);
                                }

                                if (official.IsTechTable == true)
                                {
                                    await _sqlServerMemberRoleService.UpsertMemberRoleAsync(new SqliteMemberRole
                                    {
                                        MemberId = memberId.Value,
                                        RoleId = "9722F9A2-AF8D-4251-A651-803BA2BEA110",
                                        RoleName = "TechTable",
                                        MemberCode = string.Empty,
                                        MemberName = official.MemberName ?? string.Empty,
                                        MemberSurname = official.MemberSurname ?? string.Empty,
                                        MemberEmail = official.MemberEmail
                                    }).ConfigureAwait(false);
                                }
                            }
                        }

                        // The flag is cleared only after every role call for this official has
                        // returned. A successful upsert followed by a failing role write therefore
                        // leaves the official to be upserted again on the next run.
                        official.SyncRequired = false;
                        await _sqliteFederationOfficialService.UpdateSqliteFederationOfficialAsync(official).ConfigureAwait(false);
                    }
                    else
                    {
                        Console.WriteLine($"[FederationOfficialSync] Remote upsert failed for MemberId: {official.MemberId}.");
                        allSucceeded = false;
                    }
                }

                return allSucceeded;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[FederationOfficialSync] Error syncing federation officials: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Push a list of SqliteMemberRole rows to SQL Server MemberRoleV1, then mark
        /// them SyncRequired = 0.
        /// </summary>
        public async Task<bool> SyncUpMemberRolesAsync(List<SqliteMemberRole> memberRoles)
        {
            // An empty list returns true before any connectivity check, unlike most methods here,
            // which check the server first.
            if (memberRoles.Count == 0) return true;

            try
            {
                bool isServerConnected = await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("[MemberRoleSync] Server is offline. Skipping sync.");
                    return false;
                }

                // The upsert call returns no value. Rows are cleared and saved locally once it
                // completes, and an exception from it lands in the catch with every row still
                // flagged.
                await _sqlServerMemberRoleService.UpsertMemberRolesAsync(memberRoles).ConfigureAwait(false);

                foreach (var mr in memberRoles)
                {
                    mr.SyncRequired = false;
                    await _sqliteMemberRoleService.UpdateMemberRoleAsync(mr).ConfigureAwait(false);
                }

                Console.WriteLine($"[MemberRoleSync] Synced {memberRoles.Count} role(s) to remote.");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[MemberRoleSync] Error syncing member roles: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sync up member OTP (email verification code) to SQL Server.
        /// </summary>
        public async Task<bool> SyncUpMemberOtpAsync(SqliteMemberOtp memberOtp)
        {
            try
            {
                // Use cached connectivity value first, falling back to a live check.
                bool isServerConnected = _connectivityService.IsOnline || await _connectivityService.IsServerOnlineAsync();
                if (!isServerConnected)
                {
                    Console.WriteLine("[MemberOtpSync] Server is offline. Skipping sync.");
                    return false;
                }

                // The code is pushed once. On success, the local row is marked through
                // MarkAsSyncedAsync by its SqliteMemberOtpId; the object passed in is not changed.
                var success = await _syncMemberOtpService.SyncUpMemberOtpAsync(memberOtp).ConfigureAwait(false);
                if (success)
                {
                    await _sqliteMemberOtpService.MarkAsSyncedAsync(memberOtp.SqliteMemberOtpId).ConfigureAwait(false);
                }

                return success;
            }
            catch (Exception e)
            {
                Console.WriteLine($"[MemberOtpSync] Error syncing member OTP: {e.Message}");
                return false;
            }
        }
    }
}
