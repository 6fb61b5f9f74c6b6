/*
 * Reads and writes SQL Server rows for members and their league assignments using raw ADO.NET
 * commands. Each method opens its own connection from the connection string supplied by the
 * injected configuration service. The read method returns rows from a view filtered by affiliate,
 * gender and season. The two update methods first resolve a member's AffiliateMembersV1 row
 * through the Members → AssociationMembersV1 → FederationMembersV1 → AffiliateMembersV1 joins,
 * then change the AffiliateLeagueMembersV1 row for that season. CreateMemberAsync inserts a
 * Members row and, given an affiliate, builds that same four-table chain, so a new member becomes
 * reachable by the update methods. No method uses a transaction, and most failures are written to
 * the console and returned as a failure value rather than thrown.
 */
using Microsoft.Data.SqlClient;
using WelvaDor.Data.Models.SqlServer;

namespace CalraNex.Services
{
    /// <summary>
    /// Direct SQL Server service for fetching member and league data with schema-qualified tables
    /// </summary>
    public class DirectSqlServerMemberLeagueService : IDirectSqlServerMemberLeagueService
    {
        /// <summary>
        /// This is the only shared state. It is read once per call to get the connection string,
        /// and no connection or command is kept between calls.
        /// </summary>
        private readonly ISecureConfigurationService _configService;

        /// <summary>
        /// Stores the service as given. Nothing is validated or fetched until a method runs.
        /// </summary>
        public DirectSqlServerMemberLeagueService(ISecureConfigurationService configService)
        {
            _configService = configService;
        }

        /// <summary>
        /// Get all members with their current league assignments for a specific affiliate and gender
        /// </summary>
        public async Task<IEnumerable<SqlServerAffiliateLeagueMemberView>> GetMembersByAffiliateAndGenderAsync(
            int associationFederationAffiliateId,
            int genderId,
            int calendarSeasonId)
        {
            // Get connection string from MAUI SecureConfigurationService
            var connectionString = await _configService.GetConnectionStringAsync();

            // Declared before the try so the SqlException handler can return it. On a SQL error it
            // holds whatever rows were read before the failure, possibly none.
            var members = new List<SqlServerAffiliateLeagueMemberView>();

            // GetConnectionStringAsync runs before this try, so an exception from it reaches the
            // caller directly instead of being logged by the handlers below.
            try
            {
                // The connection, command and reader are using-declarations. They are disposed in
                // reverse order when the try block is left, whether by the return or by an
                // exception.
                using var conn = new SqlConnection(connectionString);
                await conn.OpenAsync();

                // The query builds MemberFullname from ISNULL(Name,'') and ISNULL(Surname,'')
                // joined by a space, so that column is never NULL. Name 'Ann' with a NULL Surname
                // gives 'Ann ', and both NULL gives a single space. Rows are sorted by the raw
                // Name, then Surname.
                using var cmd = conn.CreateCommand();
                // Use vw_AffiliateLeagueMembers view
                // This view filters by AffiliateId + GenderId + SeasonId and provides pre-built league assignments
                cmd.CommandText = @"
                    SELECT 
                        v.MemberId,
                        v.MemberCode,
                        ISNULL(v.Name, '') + ' ' + ISNULL(v.Surname, '') AS MemberFullname,
                        v.Email,
                        v.Cellphone,
                        v.AffiliateLeagueV1Id,
                        v.AffiliateLeagueName,
                        v.AffiliateLeagueMemberV1Id,
                        v.PlayerNumber
                    FROM [appuser_schema].[vw_AffiliateLeagueMembers] v
                    WHERE v.AssociationFederationAffiliateId = @AffiliateId
                        AND v.GenderId = @GenderId
                        AND v.CalendarSeasonId = @CalendarSeasonId
                    ORDER BY v.Name, v.Surname";

                // AddWithValue infers an int parameter from each argument, so the ids are sent as
                // values and never become part of the SQL text.
                cmd.Parameters.AddWithValue("@AffiliateId", associationFederationAffiliateId);
                cmd.Parameters.AddWithValue("@GenderId", genderId);
                cmd.Parameters.AddWithValue("@CalendarSeasonId", calendarSeasonId);

                // Columns are read by position, so ordinals 0 to 8 must follow the SELECT list
                // order (MemberId first, PlayerNumber last). Adding or reordering a column in the
                // query shifts every index after it.
                using var reader = await cmd.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // League id and league member record id are NULL when there is no league assignment
                    var leagueId = reader.IsDBNull(5) ? (int?)null : reader.GetInt32(5);
                    // These are kept as nullable locals because the model receives 0 in place of
                    // NULL, while the log line below still prints NULL for a member with no
                    // assignment.
                    var recordId = reader.IsDBNull(7) ? (int?)null : reader.GetInt32(7);
                    
                    // Callers see a member without a league as AffiliateLeagueV1Id = 0 and
                    // AffiliateLeagueMemberV1Id = 0. Every other column keeps a database NULL as a
                    // C# null. A column whose type does not match GetInt32 or GetString throws,
                    // which reaches the general handler and is rethrown.
                    members.Add(new SqlServerAffiliateLeagueMemberView
                    {
                        MemberId = reader.IsDBNull(0) ? (int?)null : reader.GetInt32(0),
                        MemberCode = reader.IsDBNull(1) ? (string?)null : reader.GetString(1),
                        MemberFullname = reader.IsDBNull(2) ? (string?)null : reader.GetString(2),
                        Email = reader.IsDBNull(3) ? (string?)null : reader.GetString(3),
                        Cellphone = reader.IsDBNull(4) ? (string?)null : reader.GetString(4),
                        AffiliateLeagueV1Id = leagueId ?? 0,
                        AffiliateLeagueName = reader.IsDBNull(6) ? (string?)null : reader.GetString(6),
                        AffiliateLeagueMemberV1Id = recordId ?? 0,  // Map from AffiliateLeagueMembersV1 PK
                        PlayerNumber = reader.IsDBNull(8) ? (string?)null : reader.GetString(8), // Player number
                    });
                    
                    // Debug: Track which members have league assignments
                    Console.WriteLine($"   Read member: {members.Last().MemberFullname}, LeagueId={leagueId?.ToString() ?? "NULL"}, LeagueMemberRecordId={recordId?.ToString() ?? "NULL"}");
                }

                Console.WriteLine($"[DirectSqlServerMemberLeagueService] Loaded {members.Count} members");
                return members;
            }
            catch (SqlException sqlEx)
            {
                // Any SQL failure while connecting, querying or reading is logged and swallowed.
                // The caller gets the rows read so far, which may be an empty list.
                Console.WriteLine($"[DirectSqlServerMemberLeagueService] SQL Error loading members:");
                Console.WriteLine($"  Message: {sqlEx.Message}");
                Console.WriteLine($"  Number: {sqlEx.Number}");
                Console.WriteLine($"  State: {sqlEx.State}");
                Console.WriteLine($"  Server: {sqlEx.Server}");
                Console.WriteLine($"  Source: {sqlEx.Source}");
                return members;
            }
            catch (Exception ex)
            {
                // Any other exception, such as a cast error while reading a column, is logged and
                // rethrown unchanged, so unlike SQL errors it reaches the caller.
                Console.WriteLine($"[DirectSqlServerMemberLeagueService] Error loading members: {ex.Message}");
                Console.WriteLine($"  Type: {ex.GetType().FullName}");
                Console.WriteLine($"  StackTrace: {ex.StackTrace}");
                throw; // Re-throw to see the error in the UI
            }
        }

        /// <summary>
        /// Update a member's league assignment using direct SQL with schema qualification
        /// </summary>
        public async Task<(bool Success, int? AffiliateLeagueMemberV1Id)> UpdateMemberLeagueAssignmentAsync(
            int memberId,
            int? affiliateLeagueMemberV1Id,
            int? newAffiliateLeagueV1Id,
            int associationFederationAffiliateId,
            int genderId,
            int calendarSeasonId)
        {
            // Resolves the member's affiliate record for the given affiliate and season, finds any
            // existing league row for it, then deletes, updates or inserts. The member ends up in
            // newAffiliateLeagueV1Id, or in no league when that is null. The returned id is the
            // league row that now exists, or null when there is none or the call failed.
            Console.WriteLine($"🔧 [UpdateMemberLeagueAssignmentAsync] START");
            Console.WriteLine($"   MemberId: {memberId}");
            Console.WriteLine($"   AffiliateLeagueMemberV1Id: {affiliateLeagueMemberV1Id?.ToString() ?? "NULL"}");
            Console.WriteLine($"   NewLeagueId: {newAffiliateLeagueV1Id?.ToString() ?? "NULL"}");
            Console.WriteLine($"   AffiliateId: {associationFederationAffiliateId}");
            Console.WriteLine($"   GenderId: {genderId}");
            Console.WriteLine($"   SeasonId: {calendarSeasonId}");

            // Get connection string from MAUI SecureConfigurationService
            var connectionString = await _configService.GetConnectionStringAsync();
            // Only whether a value is present is logged, so the connection string itself never
            // reaches the console.
            Console.WriteLine($"   ConnectionString: {(string.IsNullOrEmpty(connectionString) ? "NULL" : "[configured]")}");

            // As in the read method, an exception from fetching the connection string above
            // propagates to the caller instead of becoming a (false, null) result.
            try
            {
                using var conn = new SqlConnection(connectionString);
                Console.WriteLine($"   Opening SQL connection...");
                await conn.OpenAsync();
                Console.WriteLine($"   ✅ SQL connection opened successfully");

                // Step 1: Find AffiliateMemberV1Id via the 4-table chain
                // Members → AssociationMembersV1 → FederationMembersV1 → AffiliateMembersV1
                int? affiliateMemberV1Id = null;
                // Both stay null unless a lookup finds a row. Step 3 branches only on these values
                // and on newAffiliateLeagueV1Id.
                int? existingRecordId = null;

                // The joins follow the member through association and federation membership to the
                // affiliate record for this affiliate and season. ExecuteScalar takes the first
                // column of the first row, so if several AffiliateMembersV1 rows match, one of
                // them is used with no defined order.
                using var checkCmd = conn.CreateCommand();
                checkCmd.CommandText = @"
                        SELECT am.AffiliateMemberV1Id
                        FROM dbo.Members m
                        INNER JOIN dbo.AssociationMembersV1 asm ON m.MemberId = asm.MemberId
                        INNER JOIN dbo.FederationMembersV1 fm ON asm.AssociationMemberV1Id = fm.AssociationMemberV1Id
                        INNER JOIN dbo.AffiliateMembersV1 am ON fm.FederationMemberV1Id = am.FederationMemberV1Id
                        WHERE m.MemberId = @MemberId
                        AND am.CalendarSeasonId = @CalendarSeasonId
                        AND am.AssociationFederationAffiliateId = @AffiliateId";
                checkCmd.Parameters.AddWithValue("@MemberId", memberId);
                checkCmd.Parameters.AddWithValue("@CalendarSeasonId", calendarSeasonId);
                checkCmd.Parameters.AddWithValue("@AffiliateId", associationFederationAffiliateId);

                var result = await checkCmd.ExecuteScalarAsync();
                // A missing row gives null and a NULL column gives DBNull.Value. Both mean the
                // member has no affiliate record here, and step 2 is then skipped.
                if (result != null && result != DBNull.Value)
                {
                    affiliateMemberV1Id = Convert.ToInt32(result);
                    Console.WriteLine($"   Found AffiliateMemberV1Id: {affiliateMemberV1Id} for MemberId: {memberId}");
                }
                else
                {
                    Console.WriteLine($"   No AffiliateMembersV1 record found for MemberId: {memberId}");
                }

                // Step 2: Check if league assignment already exists in AffiliateLeagueMembersV1
                if (affiliateMemberV1Id != null)
                {
                    // The league row is matched by affiliate member and season only, not by
                    // league. This finds the member's assignment whichever league it points to
                    // now; if several rows exist, the first one returned is used.
                    using var checkCmd2 = conn.CreateCommand();
                    checkCmd2.CommandText = @"
                        SELECT AffiliateLeagueMemberV1Id 
                        FROM dbo.AffiliateLeagueMembersV1
                        WHERE AffiliateMemberV1Id = @AffiliateMemberV1Id
                        AND CalendarSeasonId = @CalendarSeasonId";
                    // The null-forgiving operator is only a compiler hint: the enclosing if
                    // already guarantees a value.
                    checkCmd2.Parameters.AddWithValue("@AffiliateMemberV1Id", affiliateMemberV1Id!.Value);
                    checkCmd2.Parameters.AddWithValue("@CalendarSeasonId", calendarSeasonId);

                    result = await checkCmd2.ExecuteScalarAsync();
                    if (result != null && result != DBNull.Value)
                    {
                        existingRecordId = Convert.ToInt32(result);
                        Console.WriteLine($"   Found existing AffiliateLeagueMemberV1Id: {existingRecordId}");
                    }
                    else
                    {
                        Console.WriteLine($"   No existing league assignment found");
                    }
                }

                // Step 3: Handle league assignment
                if (newAffiliateLeagueV1Id == null)
                {
                    // Delete the assignment if setting to null (no league)
                    if (existingRecordId != null)
                    {
                        // The row is removed by its own key. The affected row count is not read,
                        // and success is returned either way.
                        using var deleteCmd = conn.CreateCommand();
                        deleteCmd.CommandText = @"
                            DELETE FROM dbo.AffiliateLeagueMembersV1
                            WHERE AffiliateLeagueMemberV1Id = @RecordId";
                        deleteCmd.Parameters.AddWithValue("@RecordId", existingRecordId.Value);
                        await deleteCmd.ExecuteNonQueryAsync();
                        Console.WriteLine($"[DirectSqlServerMemberLeagueService] Deleted league assignment for member {memberId}");
                        return (true, default(int?));
                    }
                    else
                    {
                        // Clearing a league that was never assigned counts as success with nothing
                        // to do. This branch also covers a member with no affiliate record,
                        // because existingRecordId is then still null.
                        return (true, default(int?));
                    }
                }
                else
                {
                    // Update or insert league assignment
                    if (existingRecordId != null)
                    {
                        // Update existing assignment
                        using var updateCmd = conn.CreateCommand();
                        // The existing row is moved to the new league in place, so its
                        // AffiliateLeagueMemberV1Id and any PlayerNumber stored on it are kept.
                        updateCmd.CommandText = @"
                            UPDATE dbo.AffiliateLeagueMembersV1
                            SET AffiliateLeagueV1Id = @LeagueId
                            WHERE AffiliateLeagueMemberV1Id = @RecordId";
                        updateCmd.Parameters.AddWithValue("@LeagueId", newAffiliateLeagueV1Id.Value);
                        updateCmd.Parameters.AddWithValue("@RecordId", existingRecordId.Value);
                        await updateCmd.ExecuteNonQueryAsync();
                        Console.WriteLine($"[DirectSqlServerMemberLeagueService] Updated league for member {memberId} to {newAffiliateLeagueV1Id}");
                        // The caller gets the same id the row had before. For example, record 57
                        // stays 57 even though its league changed.
                        return (true, existingRecordId.Value);
                    }
                    else
                    {
                        // Insert new assignment - member already has AffiliateMemberV1Id from lookup above
                        if (affiliateMemberV1Id == null)
                        {
                            // This is reached when neither a league row nor an affiliate record
                            // exists. Without an AffiliateMemberV1Id there is nothing for the new
                            // row to reference, so nothing is written.
                            Console.WriteLine($"   ERROR: Cannot create league assignment - member {memberId} has no AffiliateMembersV1 record");
                            return (false, default(int?));
                        }
                        
                        // Insert errors are caught here and turned into (false, null). They never
                        // reach the SqlException handler below and are logged with their message
                        // only.
                        try
                        {
                            using var insertCmd = conn.CreateCommand();
                            // The INSERT and SELECT SCOPE_IDENTITY() run as one batch on one
                            // command, so the identity read back is the one from this insert and
                            // not from a trigger or another session. PlayerNumber is not supplied,
                            // so this call sets no player number.
                            insertCmd.CommandText = @"
                                INSERT INTO dbo.AffiliateLeagueMembersV1 (AffiliateMemberV1Id, AffiliateLeagueV1Id, CalendarSeasonId)
                                VALUES (@AffiliateMemberV1Id, @LeagueId, @CalendarSeasonId);
                                SELECT CAST(SCOPE_IDENTITY() AS INT);";

                            insertCmd.Parameters.AddWithValue("@AffiliateMemberV1Id", affiliateMemberV1Id!.Value);
                            insertCmd.Parameters.AddWithValue("@LeagueId", newAffiliateLeagueV1Id.Value);
                            insertCmd.Parameters.AddWithValue("@CalendarSeasonId", calendarSeasonId);

                            // ExecuteScalar returns the first value of the batch's result, which
                            // is the cast identity. NULL there means no identity was produced, and
                            // that is reported as failure.
                            var newId = await insertCmd.ExecuteScalarAsync();
                            if (newId == null || newId == DBNull.Value)
                            {
                                Console.WriteLine($"[DirectSqlServerMemberLeagueService] ERROR: INSERT returned NULL identity");
                                return (false, default(int?));
                            }
                            else
                            {
                                int newRecordId = Convert.ToInt32(newId);
                                Console.WriteLine($"[DirectSqlServerMemberLeagueService] Inserted new league assignment for AffiliateMemberV1Id {affiliateMemberV1Id.Value}, new ID: {newRecordId}");
                                return (true, newRecordId);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"[DirectSqlServerMemberLeagueService] Error inserting new league assignment: {ex.Message}");
                            return (false, default(int?));
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // Handles SQL errors from the lookups, the delete and the update; insert errors
                // were already handled by the inner catch. All of them end as (false, null) and
                // are never rethrown.
                Console.WriteLine($"[DirectSqlServerMemberLeagueService] SQL Error updating league assignment:");
                Console.WriteLine($"  Message: {sqlEx.Message}");
                Console.WriteLine($"  Number: {sqlEx.Number}");
                Console.WriteLine($"  State: {sqlEx.State}");
                Console.WriteLine($"  Server: {sqlEx.Server}");
                Console.WriteLine($"  Source: {sqlEx.Source}");
                Console.WriteLine($"  StackTrace: {sqlEx.StackTrace}");
                return (false, default(int?));
            }
            catch (Exception ex)
            {
                // Non-SQL failures, such as Convert.ToInt32 failing on a lookup value, also end as
                // (false, null).
                Console.WriteLine($"[DirectSqlServerMemberLeagueService] Error updating league assignment: {ex.Message}");
                Console.WriteLine($"  StackTrace: {ex.StackTrace}");
                return (false, default(int?));
            }
        }

        /// <summary>
        /// Update player number directly in AffiliateLeagueMembersV1.PlayerNumber
        /// </summary>
        public async Task<bool> UpdatePlayerNumberAsync(
            int memberId,
            int? affiliateLeagueV1Id,
            string playerNumber,
            int calendarSeasonId)
        {
            // Sets PlayerNumber on the member's league row for the season, creating that row when
            // none exists and a league is supplied. Returns true when the update or insert
            // statement ran without error, and false when no league is available or any error
            // occurs.
            Console.WriteLine($"🔧 [UpdatePlayerNumberAsync] START");
            Console.WriteLine($"   MemberId: {memberId}");
            Console.WriteLine($"   AffiliateLeagueV1Id: {affiliateLeagueV1Id?.ToString() ?? "NULL"}");
            Console.WriteLine($"   PlayerNumber: {playerNumber ?? "NULL"}");
            Console.WriteLine($"   SeasonId: {calendarSeasonId}");
            
            // This is fetched outside the try, so a failure here throws to the caller rather than
            // returning false.
            var connectionString = await _configService.GetConnectionStringAsync();

            try
            {
                using var conn = new SqlConnection(connectionString);
                Console.WriteLine($"   Opening SQL connection...");
                await conn.OpenAsync();
                Console.WriteLine($"   ✅ SQL connection opened successfully");

                // Step 1: Check if member has an AffiliateMembersV1 record for this season
                int? affiliateMemberV1Id = null;
                // Unlike the lookup in UpdateMemberLeagueAssignmentAsync, this join filters by
                // member and season only, not by affiliate. A member with affiliate records under
                // more than one affiliate in the season gets whichever row ExecuteScalar returns
                // first.
                using (var checkCmd = conn.CreateCommand())
                {
                    checkCmd.CommandText = @"
                        SELECT am.AffiliateMemberV1Id
                        FROM dbo.Members m
                        INNER JOIN dbo.AssociationMembersV1 asm ON m.MemberId = asm.MemberId
                        INNER JOIN dbo.FederationMembersV1 fm ON asm.AssociationMemberV1Id = fm.AssociationMemberV1Id
                        INNER JOIN dbo.AffiliateMembersV1 am ON fm.FederationMemberV1Id = am.FederationMemberV1Id
                        WHERE m.MemberId = @MemberId
                        AND am.CalendarSeasonId = @CalendarSeasonId";
                    checkCmd.Parameters.AddWithValue("@MemberId", memberId);
                    checkCmd.Parameters.AddWithValue("@CalendarSeasonId", calendarSeasonId);
                    
                    var result = await checkCmd.ExecuteScalarAsync();
                    if (result != null && result != DBNull.Value)
                    {
                        affiliateMemberV1Id = Convert.ToInt32(result);
                        Console.WriteLine($"   Found AffiliateMemberV1Id: {affiliateMemberV1Id.Value} for MemberId: {memberId}");
                    }
                    else
                    {
                        Console.WriteLine($"   No AffiliateMembersV1 record found for MemberId: {memberId}");
                    }
                }

                // Step 2: Check if AffiliateLeagueMembersV1 record exists
                int? existingRecordId = null;
                // Step 2 runs only when step 1 found an affiliate record. Otherwise
                // existingRecordId stays null and control goes to the insert branch.
                if (affiliateMemberV1Id != null)
                {
                    using (var checkCmd = conn.CreateCommand())
                    {
                        checkCmd.CommandText = @"
                        SELECT AffiliateLeagueMemberV1Id 
                        FROM dbo.AffiliateLeagueMembersV1
                        WHERE AffiliateMemberV1Id = @AffiliateMemberV1Id
                        AND CalendarSeasonId = @CalendarSeasonId";
                        checkCmd.Parameters.AddWithValue("@AffiliateMemberV1Id", affiliateMemberV1Id.Value);
                        checkCmd.Parameters.AddWithValue("@CalendarSeasonId", calendarSeasonId);
                        
                        var result = await checkCmd.ExecuteScalarAsync();
                        if (result != null && result != DBNull.Value)
                        {
                            existingRecordId = Convert.ToInt32(result);
                            Console.WriteLine($"   Found existing AffiliateLeagueMemberV1Id: {existingRecordId}");
                        }
                        else
                        {
                            Console.WriteLine($"   No existing league assignment found");
                        }
                    }
                }

                // Step 3: Update or insert
                if (existingRecordId != null)
                {
                    // Update existing record
                    using var updateCmd = conn.CreateCommand();
                    // Only PlayerNumber changes and the row keeps its league, so
                    // affiliateLeagueV1Id has no effect whenever a row already exists.
                    updateCmd.CommandText = @"
                        UPDATE dbo.AffiliateLeagueMembersV1
                        SET PlayerNumber = @PlayerNumber
                        WHERE AffiliateLeagueMemberV1Id = @RecordId";
                    // A null playerNumber is sent as DBNull.Value, which clears the stored number.
                    // An empty string is stored as an empty string.
                    updateCmd.Parameters.AddWithValue("@PlayerNumber", playerNumber ?? (object)DBNull.Value);
                    updateCmd.Parameters.AddWithValue("@RecordId", existingRecordId.Value);
                    
                    await updateCmd.ExecuteNonQueryAsync();
                    Console.WriteLine($"[DirectSqlServerMemberLeagueService] Updated player number for member {memberId} to {playerNumber}");
                }
                else
                {
                    // Insert new record if league is assigned
                    if (affiliateLeagueV1Id != null)
                    {
                        try
                        {
                            using var insertCmd = conn.CreateCommand();
                            // INSERT ... SELECT takes AffiliateMemberV1Id from an existing
                            // AffiliateMembersV1 row, so a row is written only when that id exists
                            // there. When nothing matches, zero rows are inserted, no error is
                            // raised, and the method still returns true.
                            insertCmd.CommandText = @"
                                INSERT INTO dbo.AffiliateLeagueMembersV1 (AffiliateMemberV1Id, AffiliateLeagueV1Id, CalendarSeasonId, PlayerNumber)
                                SELECT AffiliateMemberV1Id, @LeagueId, @CalendarSeasonId, @PlayerNumber
                                FROM dbo.AffiliateMembersV1
                                WHERE AffiliateMemberV1Id = @MemberId";
                            // @MemberId is bound to the AffiliateMemberV1Id found in step 1, not
                            // to memberId. When step 1 found nothing, DBNull is sent, and
                            // comparing with NULL matches no row.
                            insertCmd.Parameters.AddWithValue("@MemberId", (object?)affiliateMemberV1Id ?? DBNull.Value);
                            insertCmd.Parameters.AddWithValue("@LeagueId", affiliateLeagueV1Id.Value);
                            insertCmd.Parameters.AddWithValue("@CalendarSeasonId", calendarSeasonId);
                            insertCmd.Parameters.AddWithValue("@PlayerNumber", playerNumber ?? (object)DBNull.Value);
                            
                            await insertCmd.ExecuteNonQueryAsync();
                            Console.WriteLine($"[DirectSqlServerMemberLeagueService] Inserted new league assignment for member {memberId} with player number {playerNumber}");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"[DirectSqlServerMemberLeagueService] Error inserting new league assignment: {ex.Message}");
                            return false;
                        }
                    }
                    else
                    {
                        // With no existing row and no league to place the member in, there is no
                        // row to hold the number, so false is returned without writing anything.
                        Console.WriteLine($"[DirectSqlServerMemberLeagueService] No league assignment found for member {memberId}, cannot update player number");
                        return false;
                    }
                }

                // Reached after a successful update, or after an insert statement that ran without
                // error whether or not it added a row.
                return true;
            }
            catch (SqlException sqlEx)
            {
                // SQL errors from the lookups or the update end here as false; insert errors are
                // caught by the inner handler first.
                Console.WriteLine($"[DirectSqlServerMemberLeagueService] SQL Error updating player number:");
                Console.WriteLine($"  Message: {sqlEx.Message}");
                Console.WriteLine($"  Number: {sqlEx.Number}");
                Console.WriteLine($"  State: {sqlEx.State}");
                Console.WriteLine($"  Server: {sqlEx.Server}");
                Console.WriteLine($"  Source: {sqlEx.Source}");
                Console.WriteLine($"  StackTrace: {sqlEx.StackTrace}");
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[DirectSqlServerMemberLeagueService] Error updating player number: {ex.Message}");
                Console.WriteLine($"  StackTrace: {ex.StackTrace}");
                return false;
            }
        }

        /// <summary>
        /// Create a new member in SQL Server dbo.Members table and AssociationMembersV1 table
        /// </summary>
        public async Task<(bool Success, int? NewMemberId, string? ErrorMessage, int? NewAffiliateMemberId)> CreateMemberAsync(
            string name, string surname, string? email, string? idNumber, string? cellphone,
            int? affiliateId, int? genderId, int registrationTypeId, int calendarSeasonId)
        {
            // Creates a member unless one with the same email already exists. When a positive
            // affiliateId is given, it then builds the association, federation and affiliate rows
            // that link the member to that affiliate for the season. Returns the member id, an
            // error message on failure, and the new AffiliateMemberV1Id, which is null when no
            // affiliate rows were created.
            Console.WriteLine($"🔧 [CreateMemberAsync] START");
            Console.WriteLine($"   Name: {name}");
            Console.WriteLine($"   Surname: {surname}");
            Console.WriteLine($"   Email: {email ?? "NULL"}");
            Console.WriteLine($"   IdNumber: {idNumber ?? "NULL"}");
            Console.WriteLine($"   Cellphone: {cellphone ?? "NULL"}");
            Console.WriteLine($"   AffiliateId: {affiliateId?.ToString() ?? "NULL"}");
            Console.WriteLine($"   GenderId: {genderId?.ToString() ?? "NULL"}");
            Console.WriteLine($"   RegistrationTypeId: {registrationTypeId}");
            Console.WriteLine($"   SeasonId: {calendarSeasonId}");
            
            // Fetched outside the try, so a failure here throws to the caller instead of producing
            // an error tuple.
            var connectionString = await _configService.GetConnectionStringAsync();

            try
            {
                using var conn = new SqlConnection(connectionString);
                Console.WriteLine($"   Opening SQL connection...");
                await conn.OpenAsync();
                Console.WriteLine($"   ✅ SQL connection opened successfully");

                // ── Email uniqueness guard ────────────────────────────────────────
                // A member is identified by their email address. If a row with this
                // email already exists, return THAT member's ID instead of inserting
                // a duplicate.
                if (!string.IsNullOrWhiteSpace(email))
                {
                    // A null, empty or whitespace-only email skips this check, so such calls
                    // always insert a new member. TOP 1 returns a single MemberId even when
                    // several rows share the email.
                    using var emailCheckCmd = conn.CreateCommand();
                    emailCheckCmd.CommandText = @"
                        SELECT TOP 1 MemberId 
                        FROM dbo.Members 
                        WHERE Email = @Email";
                    emailCheckCmd.Parameters.AddWithValue("@Email", email.Trim());

                    var existingByEmail = await emailCheckCmd.ExecuteScalarAsync();
                    if (existingByEmail != null && existingByEmail != DBNull.Value)
                    {
                        System.Console.WriteLine(
                            $"[DirectSqlServerMemberLeagueService] Email {email} already exists — returning existing MemberId.");
                        // An existing email returns success with that MemberId and a null
                        // affiliate member id. No member, association, federation or affiliate
                        // rows are created or checked for it, even when affiliateId is given.
                        return (true, Convert.ToInt32(existingByEmail), null, null);
                    }
                }

                // 1. Generate a unique MemberCode: YYMMDDHHmm
                // Example: if today is 2025-01-04 10:33 UTC → "2501041033"
                // Collision guard: retry after a short delay; after 10 attempts the last two digits are replaced by random digits
                bool codeGenerated = false;
                // attempts counts collisions. The loop stops at the first free code or after ten
                // collisions.
                int attempts = 0;
                string memberCode = string.Empty;
                
                while (!codeGenerated && attempts < 10)
                {
                    // The code has minute resolution, so two members created in the same UTC
                    // minute produce the same base code and the second one collides.
                    var now = DateTime.UtcNow;
                    memberCode = now.ToString("yyMMddHHmm");  // 10-digit base
                    
                    // Check for collision
                    using var checkCodeCmd = conn.CreateCommand();
                    checkCodeCmd.CommandText = @"
                        SELECT TOP 1 MemberId 
                        FROM dbo.Members 
                        WHERE MemberCode = @MemberCode";
                    checkCodeCmd.Parameters.AddWithValue("@MemberCode", memberCode);
                    
                    var existing = await checkCodeCmd.ExecuteScalarAsync();
                    codeGenerated = (existing == null || existing == DBNull.Value);
                    
                    if (!codeGenerated)
                    {
                        // Each retry waits 100 ms, so ten retries span about one second. Unless
                        // the UTC minute changes in that time, they regenerate the same code and
                        // the loop ends in the fallback below.
                        await Task.Delay(100);
                        attempts++;
                        if (attempts >= 10)
                        {
                            // After 10 attempts, append random 2 digits for uniqueness
                            var random = new Random();
                            // Keeps the first eight digits (year through hour) and replaces the
                            // two minute digits with a number from 10 to 98, because Random.Next
                            // excludes its upper bound. For example, base 12345678 with random 42
                            // gives 1234567842.
                            var baseCode = memberCode.Substring(0, 8);
                            var randomDigits = random.Next(10, 99);
                            memberCode = baseCode + randomDigits.ToString();
                            codeGenerated = true;
                        }
                    }
                }

                Console.WriteLine($"[DirectSqlServerMemberLeagueService] Generated unique MemberCode: {memberCode}");

                // 2. Generate DateTo = Dec 31, 11:59:59 PM current year (end of membership period)
                var now2 = DateTime.UtcNow;
                // Membership runs from now to the last second of 31 December of the current UTC
                // year. Every member created during the same year gets the same DateTo.
                var dateTo = new DateTime(now2.Year, 12, 31, 23, 59, 59); // Dec 31 of current year

                // 3. Insert into dbo.Members table
                using var insertCmd = conn.CreateCommand();
                // IsActive is fixed at 1, and DateFrom, DateUpsert and DateTimeActioned all get
                // the same timestamp now2. SCOPE_IDENTITY in the same batch returns the new
                // MemberId.
                insertCmd.CommandText = @"
                    INSERT INTO dbo.Members (
                        MemberCode, 
                        Name, 
                        Surname, 
                        Email, 
                        IdNumber, 
                        Cellphone, 
                        GenderId, 
                        RegistrationTypeId, 
                        IsActive,
                        DateFrom,
                        DateTo,
                        DateUpsert,
                        DateTimeActioned,
                        StatusActioned,
                        MembershipStatus
                    )
                    VALUES (
                        @MemberCode, 
                        @Name, 
                        @Surname, 
                        @Email, 
                        @IdNumber, 
                        @Cellphone, 
                        @GenderId, 
                        @RegistrationTypeId, 
                        1,
                        @DateFrom,
                        @DateTo,
                        @DateUpsert,
                        @DateTimeActioned,
                        @StatusActioned,
                        @MembershipStatus
                    );
                    SELECT CAST(SCOPE_IDENTITY() AS INT);";

                insertCmd.Parameters.AddWithValue("@MemberCode", memberCode);
                insertCmd.Parameters.AddWithValue("@Name", name.Trim());
                insertCmd.Parameters.AddWithValue("@Surname", surname.Trim());
                // Optional text fields become DBNull.Value when null, so those columns store NULL.
                // Name and Surname are trimmed above; a null name or surname throws there and is
                // caught as a general error before any row is written.
                insertCmd.Parameters.AddWithValue("@Email", email ?? (object)DBNull.Value);
                insertCmd.Parameters.AddWithValue("@IdNumber", idNumber ?? (object)DBNull.Value);
                insertCmd.Parameters.AddWithValue("@Cellphone", cellphone ?? (object)DBNull.Value);
                // The cast to object? is needed because ?? cannot combine int? with DBNull
                // directly.
                insertCmd.Parameters.AddWithValue("@GenderId", (object?)genderId ?? DBNull.Value);
                insertCmd.Parameters.AddWithValue("@RegistrationTypeId", registrationTypeId);
                insertCmd.Parameters.AddWithValue("@DateFrom", now2);
                insertCmd.Parameters.AddWithValue("@DateTo", dateTo);
                insertCmd.Parameters.AddWithValue("@DateUpsert", now2);
                insertCmd.Parameters.AddWithValue("@DateTimeActioned", now2);
                insertCmd.Parameters.AddWithValue("@StatusActioned", "Created");
                insertCmd.Parameters.AddWithValue("@MembershipStatus", "active");

                // Convert.ToInt32 turns the returned identity object into the new member's key. A
                // DBNull result would throw here and be caught by the handlers below.
                var result = await insertCmd.ExecuteScalarAsync();
                int memberId = Convert.ToInt32(result);
                // Stays null unless the affiliate branch runs to its end, and is returned to the
                // caller as NewAffiliateMemberId.
                int? affiliateMemberV1Id = null;
                
                Console.WriteLine($"[DirectSqlServerMemberLeagueService] Created member with ID: {memberId}, MemberCode: {memberCode}");

                // 4. Create AssociationMembersV1 record (code = 'A' + MemberCode)
                if (affiliateId != null && affiliateId > 0)
                {
                    // Get AssociationId from affiliate's FederationId
                    using var getAffiliateInfoCmd = conn.CreateCommand();
                    // Looks up the affiliate's AssociationFederationId and, through it, the
                    // AssociationId. The first goes on the federation row and the second on the
                    // association row.
                    getAffiliateInfoCmd.CommandText = @"
                        SELECT afa.AssociationFederationId, af.AssociationId
                        FROM dbo.AssociationFederationAffiliates afa
                        INNER JOIN dbo.AssociationFederations af ON afa.AssociationFederationId = af.AssociationFederationId
                        WHERE afa.AssociationFederationAffiliateId = @AffiliateId";
                    getAffiliateInfoCmd.Parameters.AddWithValue("@AffiliateId", affiliateId.Value);
                    
                    int? associationFederationId = null;
                    int? associationId = null;
                    
                    // The using block closes the reader before the next command runs on the same
                    // connection. A SqlConnection cannot execute another command while a reader is
                    // open unless multiple active result sets are enabled.
                    using (var reader = await getAffiliateInfoCmd.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            associationFederationId = reader.GetInt32(0);
                            associationId = reader.GetInt32(1);
                            Console.WriteLine($"[DirectSqlServerMemberLeagueService] Found AssociationFederationId: {associationFederationId}, AssociationId: {associationId}");
                        }
                        else
                        {
                            Console.WriteLine($"[DirectSqlServerMemberLeagueService] ERROR: Could not find AssociationFederationId for affiliate {affiliateId.Value}");
                            // The Members row is already inserted at this point and stays, because
                            // nothing is wrapped in a transaction. The caller gets failure with no
                            // member id.
                            return (false, default(int?), "Invalid affiliate ID", null);
                        }
                    }
                    
                    // Association member code = 'A' + MemberCode
                    var gui = "A" + memberCode;
                    
                    // AssociationMemberCode is 'A' followed by the member code, so member code
                    // 1234567890 gives A1234567890. The same code is copied onto the federation
                    // row, and CalendarSeasonText is fixed to 'NotNeeded' here.
                    using var insertAMCmd = conn.CreateCommand();
                    insertAMCmd.CommandText = @"
                        INSERT INTO dbo.AssociationMembersV1 (
                            MemberId, 
                            AssociationMemberCode, 
                            AssociationId,
                            CalendarSeasonId,
                            CalendarSeasonText,
                            AssociationMemberDateFrom,
                            AssociationMemberDateTo,
                            IsActive
                        )
                        VALUES (
                            @MemberId, 
                            @AssociationMemberCode, 
                            @AssociationId,
                            @SeasonId,
                            'NotNeeded',
                            @DateFrom,
                            @DateTo,
                            1
                        );
                        SELECT CAST(SCOPE_IDENTITY() AS INT);";

                    insertAMCmd.Parameters.AddWithValue("@MemberId", memberId);
                    insertAMCmd.Parameters.AddWithValue("@AssociationMemberCode", gui);
                    insertAMCmd.Parameters.AddWithValue("@AssociationId", associationId.Value);
                    insertAMCmd.Parameters.AddWithValue("@SeasonId", calendarSeasonId);
                    insertAMCmd.Parameters.AddWithValue("@DateFrom", now2);
                    insertAMCmd.Parameters.AddWithValue("@DateTo", dateTo);

                    // Each of the three chain inserts reads its key with SCOPE_IDENTITY, and that
                    // key is the foreign key of the next insert. The association id goes into
                    // FederationMembersV1 and the federation id into AffiliateMembersV1, forming
                    // the chain the update methods join through.
                    var asmResult = await insertAMCmd.ExecuteScalarAsync();
                    int associationMemberV1Id = Convert.ToInt32(asmResult);
                    
                    Console.WriteLine($"[DirectSqlServerMemberLeagueService] Created AssociationMembersV1 with ID: {associationMemberV1Id}, AssociationMemberCode: {gui}");

                    // 5. Create FederationMembersV1 record
                    // Get CalendarSeasonText ("Description" column in SQL Server)
                    var calendarSeasonText = $"Season {calendarSeasonId}"; // Default fallback
                    // The federation row stores the season's Description. If the season row is
                    // missing or its Description is NULL, the text stays 'Season ' followed by the
                    // id, for example 'Season 7'.
                    using var getSeasonTextCmd = conn.CreateCommand();
                    getSeasonTextCmd.CommandText = @"
                        SELECT Description 
                        FROM dbo.CalendarSeasons 
                        WHERE CalendarSeasonId = @SeasonId";
                    getSeasonTextCmd.Parameters.AddWithValue("@SeasonId", calendarSeasonId);
                    var seasonTextResult = await getSeasonTextCmd.ExecuteScalarAsync();
                    if (seasonTextResult != null && seasonTextResult != DBNull.Value)
                    {
                        calendarSeasonText = seasonTextResult.ToString() ?? calendarSeasonText;
                    }

                    using var insertFedCmd = conn.CreateCommand();
                    insertFedCmd.CommandText = @"
                        INSERT INTO dbo.FederationMembersV1 (
                            AssociationMemberV1Id, 
                            AssociationFederationId, 
                            FederationMemberDateFrom,
                            FederationMemberDateTo,
                            CalendarSeasonId,
                            CalendarSeasonText,
                            IsActive,
                            AssociationMemberCode,
                            StatusActioned,
                            DateTimeActioned
                        )
                        VALUES (
                            @AssociationMemberV1Id, 
                            @AssociationFederationId, 
                            @DateFrom,
                            @DateTo,
                            @SeasonId,
                            @SeasonText,
                            1,
                            @AssociationMemberCode,
                            @StatusActioned,
                            @DateTimeActioned
                        );
                        SELECT CAST(SCOPE_IDENTITY() AS INT);";

                    insertFedCmd.Parameters.AddWithValue("@AssociationMemberV1Id", associationMemberV1Id);
                    insertFedCmd.Parameters.AddWithValue("@AssociationFederationId", associationFederationId.Value);
                    insertFedCmd.Parameters.AddWithValue("@DateFrom", now2);
                    insertFedCmd.Parameters.AddWithValue("@DateTo", dateTo);
                    insertFedCmd.Parameters.AddWithValue("@SeasonId", calendarSeasonId);
                    insertFedCmd.Parameters.AddWithValue("@SeasonText", calendarSeasonText);
                    insertFedCmd.Parameters.AddWithValue("@AssociationMemberCode", gui);
                    insertFedCmd.Parameters.AddWithValue("@StatusActioned", "Created");
                    insertFedCmd.Parameters.AddWithValue("@DateTimeActioned", now2);

                    var fedResult = await insertFedCmd.ExecuteScalarAsync();
                    int federationMemberV1Id = Convert.ToInt32(fedResult);
                    Console.WriteLine($"[DirectSqlServerMemberLeagueService] Created FederationMembersV1 with ID: {federationMemberV1Id}");

                    // 6. Create AffiliateMembersV1 record
                    using var insertAffCmd = conn.CreateCommand();
                    // Uses the caller's affiliateId with the same season and dates as the other
                    // rows, completing the chain for this affiliate and season.
                    insertAffCmd.CommandText = @"
                        INSERT INTO dbo.AffiliateMembersV1 (
                            FederationMemberV1Id, 
                            AssociationFederationAffiliateId, 
                            CalendarSeasonId,
                            AffiliateMemberDateFrom,
                            AffiliatMemberDateTo,
                            IsActive,
                            DateTimeActioned,
                            StatusActioned
                        )
                        VALUES (
                            @FederationMemberV1Id, 
                            @AffiliateId, 
                            @SeasonId,
                            @DateFrom,
                            @DateTo,
                            1,
                            @DateTimeActioned,
                            @StatusActioned
                        );
                        SELECT CAST(SCOPE_IDENTITY() AS INT);";

                    insertAffCmd.Parameters.AddWithValue("@FederationMemberV1Id", federationMemberV1Id);
                    insertAffCmd.Parameters.AddWithValue("@AffiliateId", affiliateId.Value);
                    insertAffCmd.Parameters.AddWithValue("@SeasonId", calendarSeasonId);
                    insertAffCmd.Parameters.AddWithValue("@DateFrom", now2);
                    insertAffCmd.Parameters.AddWithValue("@DateTo", dateTo);
                    insertAffCmd.Parameters.AddWithValue("@DateTimeActioned", now2);
                    insertAffCmd.Parameters.AddWithValue("@StatusActioned", "Created");

                    // The new affiliate member id is returned, so a provisional player's fixture row can
                    // name the player.
                    affiliateMemberV1Id = Convert.ToInt32(await insertAffCmd.ExecuteScalarAsync());
                    System.Console.WriteLine($"[DirectSqlServerMemberLeagueService] Created AffiliateMembersV1 record");
                }

                // On success, memberId is the new row's key. The last value is the new
                // AffiliateMemberV1Id, or null when affiliateId was null or not positive.
                return (true, memberId, null, affiliateMemberV1Id);
            }
            catch (SqlException sqlEx)
            {
                // Any SQL failure, including one after some rows were written, returns false with
                // the SQL message prefixed by 'Database error: '. Rows already inserted are not
                // removed.
                System.Console.WriteLine($"[DirectSqlServerMemberLeagueService] SQL Error creating member:");
                System.Console.WriteLine($"  Message: {sqlEx.Message}");
                System.Console.WriteLine($"  Number: {sqlEx.Number}");
                System.Console.WriteLine($"  State: {sqlEx.State}");
                System.Console.WriteLine($"  Server: {sqlEx.Server}");
                System.Console.WriteLine($"  Source: {sqlEx.Source}");
                System.Console.WriteLine($"  StackTrace: {sqlEx.StackTrace}");
                return (false, default(int?), $"Database error: {sqlEx.Message}", null);
            }
            catch (System.Exception ex)
            {
                // Other failures, such as a null name or surname reaching Trim, return false with
                // 'Error: ' followed by the exception message.
                System.Console.WriteLine($"[DirectSqlServerMemberLeagueService] Error creating member: {ex.Message}");
                System.Console.WriteLine($"  StackTrace: {ex.StackTrace}");
                return (false, default(int?), $"Error: {ex.Message}", null);
            }
        }
    }
}
