using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Services;

/// <summary>
/// Contract for pushing locally stored league data up to the central server. Each bulk method
/// reports success as a bool rather than throwing, so callers decide whether to retry or show a
/// pending banner. Entities that fail stay pending and are picked up by a later run, which is why
/// pending counts are exposed separately from the sync calls.
/// </summary>
public interface IDataSyncUpService
{
    /// <summary>
    /// Execute sync up on page (to queue up sync) as well as sync to database
    /// </summary>
    Task RunSyncUpRoutineAsync(int calendarSeasonId, string userEmail, string userRole);

    /// <summary>
    /// Create member on MAUI SQLite, Member Table
    /// and sync up member data to Database
    /// </summary>
    /// <param name="sqliteCurrentSeasonMember"></param>
    /// <returns>
    /// Result
    /// </returns>
    Task<bool> SyncUpMembersAsync(SqliteCurrentSeasonMember sqliteCurrentSeasonMember);

    /// <summary>
    /// Syncs affiliate league members to database in bulk
    /// </summary>
    /// <param name="sqliteAffiliateLeagueMembers">List of affiliate league members to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpAffiliateLeagueMembersAsync(List<SqliteAffiliateLeagueMember> sqliteAffiliateLeagueMembers);

    /// <summary>
    /// Syncs current season members to database in bulk
    /// </summary>
    /// <param name="members">List of current season members to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpMembersAsync(IList<SqliteCurrentSeasonMember> members);

    /// <summary>
    /// Syncs affiliate leagues to database in bulk
    /// </summary>
    /// <param name="teams">List of affiliate leagues to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpAffiliateLeaguesAsync(List<SqliteAffiliateLeague> teams);

    /// <summary>
    /// Syncs affiliate admins to database in bulk with smart upsert (INSERT or UPDATE based on existence)
    /// </summary>
    /// <param name="sqliteAffiliateAdmins">List of affiliate admins to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpAffiliateAdminsAsync(List<SqliteAffiliateAdmin> sqliteAffiliateAdmins);

    /// <summary>
    /// Gets the count of pending entities that need to be synced up to database
    /// </summary>
    /// <returns>Number of pending number update records</returns>
    Task<int> GetPendingUpdateCountAsync();

    /// <summary>
    /// Deletes an affiliate admin from database using soft delete (is_deleted = TRUE)
    /// </summary>
    /// <param name="associationFederationAffiliateId">ID of the affiliate</param>
    /// <param name="affiliateMemberV1Id">ID of the admin (affiliate_member_v1_id)</param>
    /// <param name="calendarSeasonId">ID of the season</param>
    /// <returns>True if deletion was successful, false otherwise</returns>
    Task<bool> DeleteAffiliateAdminAsync(int associationFederationAffiliateId, int affiliateMemberV1Id, int calendarSeasonId);

    /// <summary>
    /// Syncs fixture members to database in bulk
    /// </summary>
    /// <param name="fixtureMembers">List of fixture members to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpFixtureMembersAsync(List<SqliteFixtureMember> fixtureMembers);

    /// <summary>
    /// Runs the affiliate admin sync up operation
    /// </summary>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> RunAffiliateAdminSyncUpAsync();

    /// <summary>
    /// Syncs federation fixtures to database in bulk with smart upsert (INSERT or UPDATE based on last_updated timestamp)
    /// </summary>
    /// <param name="fixtures">List of federation fixtures to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpFederationFixturesAsync(List<SqliteFederationFixture> fixtures);

    /// <summary>
    /// Syncs fixture goal events to database in bulk
    /// </summary>
    /// <param name="goalEvents">List of goal events to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpFixtureGoalEventsAsync(List<SqliteFixtureGoalEvent> goalEvents);

    /// <summary>
    /// Syncs fixture penalty events to database in bulk
    /// </summary>
    /// <param name="penaltyEvents">List of penalty events to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpFixturePenaltyEventsAsync(List<SqliteFixturePenaltyEvent> penaltyEvents);

    /// <summary>
    /// Syncs fixture penalty corner events to database in bulk
    /// </summary>
    /// <param name="penaltyCornerEvents">List of penalty corner events to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpFixturePenaltyCornerEventsAsync(List<SqliteFixturePenaltyCornerEvent> penaltyCornerEvents);

    /// <summary>
    /// Syncs fixture card events to database in bulk
    /// </summary>
    /// <param name="pendingCardEvents">List of card events to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpFixtureCardEventsAsync(List<SqliteFixtureCardEvent> pendingCardEvents);

    /// <summary>
    /// Syncs fixture penalty stroke events to database in bulk
    /// </summary>
    /// <param name="penaltyStrokeEvents">List of penalty stroke events to sync</param>
    /// <returns>True if sync was successful, false otherwise</returns>
    Task<bool> SyncUpFixturePenaltyStrokeEventsAsync(List<SqliteFixturePenaltyStrokeEvent> penaltyStrokeEvents);

    /// <summary>
    /// Gets count of pending scorecard sync items for a specific fixture
    /// </summary>
    /// <param name="federationFixtureId">The fixture ID to check</param>
    /// <returns>Total count of pending sync items</returns>
    Task<int> GetPendingFixtureScorecardSyncCountAsync(int federationFixtureId);

    /// <summary>
    /// Syncs all pending scorecard data for a fixture to server
    /// </summary>
    /// <param name="federationFixtureId">The fixture ID to sync</param>
    /// <returns>True if sync successful, false otherwise</returns>
    Task<bool> SyncUpAllPendingFixtureScorecardsAsync(int federationFixtureId);

    /// <summary>
    /// Performs a comprehensive sync up of all pending data, including scorecards.
    /// This is the preferred method to call when the app resumes or comes online.
    /// </summary>
    Task<bool> SyncUpAllPendingAsync();

    /// <summary>
    /// Pushes federation officials in bulk. Like the other bulk methods, it returns true on success
    /// and false otherwise, and an empty list leaves nothing to send.
    /// </summary>
    Task<bool> SyncUpFederationOfficialsAsync(List<SqliteFederationOfficial> officials);

    /// <summary>
    /// Pushes member role assignments in bulk, returning true on success and false otherwise. Roles
    /// refer to members, so running this after the member sync keeps each role's member available
    /// on the server.
    /// </summary>
    Task<bool> SyncUpMemberRolesAsync(List<SqliteMemberRole> memberRoles);

    /// <summary>
    /// Submits a pending OTP request to the online server.
    /// </summary>
    Task<bool> SyncUpMemberOtpAsync(SqliteMemberOtp memberOtp);
}
