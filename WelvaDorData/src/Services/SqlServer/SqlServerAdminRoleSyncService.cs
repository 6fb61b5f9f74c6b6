/*
 * Assigns roles to members in two ways: by posting JSON to the AffiliateAdminRole endpoints of a
 * configured API, or by writing straight into the ASP.NET Identity tables in SQL Server. The three
 * API methods work the same way: check the input, post an anonymous object, then log the outcome
 * to the console. Those three never throw, so a caller cannot tell a failed call from a successful
 * one. SyncPendingMemberRolesAsync reads unsynced rows for an email, resolves the Identity user
 * id, inserts each missing role and marks its row synced, and unlike the others rethrows errors.
 */
namespace WelvaDor.Data.Services.SqlServer;

using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System.Net.Http.Json;

public class SqlServerAdminRoleSyncService : ISqlServerAdminRoleSyncService
{
    private readonly HttpClient _http;
    private readonly string _baseUrl;

    /// <summary>
    /// Role id sent by DeleteAdminRoleAsync, SyncAdminRoleAsync and
    /// SyncPendingAffiliateAdminRolesAsync; only SyncRoleAsync lets the caller choose another role.
    /// </summary>
    private const string AffiliateAdminRoleId = "520a222a-49aa-4b55-b0d4-9e2eecf3a778";

    public SqlServerAdminRoleSyncService(HttpClient http, IConfiguration config)
    {
        _http = http;
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://localhost:7218/api";
    }

    // ── Call API to DELETE admin role for a single member ───────────────────
    public async Task DeleteAdminRoleAsync(int memberId, string memberEmail)
    {
        // A whitespace-only email also skips; no request is sent and the method returns normally.
        if (string.IsNullOrWhiteSpace(memberEmail))
        {
            Console.WriteLine("[DeleteAdminRoleAsync] Skipped — memberEmail is empty.");
            return;
        }

        // PostAsJsonAsync serializes with web defaults, so the API receives camelCase names:
        // memberId, roleId, memberEmail.
        var request = new
        {
            MemberId    = memberId,
            RoleId      = AffiliateAdminRoleId,
            MemberEmail = memberEmail,
        };

        try
        {
            var response = await _http
                .PostAsJsonAsync(
                    $"{_baseUrl}/AffiliateAdminRole/DeleteFederationAssignedAffiliateAdminRole",
                    request)
                .ConfigureAwait(false);

            // On a non-2xx status the body is read only for the log line, and the method still
            // completes normally.
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[DeleteAdminRoleAsync] Failed ({(int)response.StatusCode}): {body}");
                return;
            }

            Console.WriteLine($"[DeleteAdminRoleAsync] Role deleted for member {memberId} / {memberEmail}");
        }
        catch (Exception ex)
        {
            // Network errors and timeouts end here and are not rethrown.
            Console.WriteLine($"[DeleteAdminRoleAsync] Exception: {ex.Message}");
        }
    }

    // ── Call API to sync admin role for a single member ─────────────────────
    public async Task SyncAdminRoleAsync(int memberId, string memberEmail)
    {
        // Same request as SyncRoleAsync, with the role fixed to AffiliateAdminRoleId.
        await SyncRoleAsync(memberId, memberEmail, AffiliateAdminRoleId).ConfigureAwait(false);
    }

    public async Task SyncRoleAsync(int memberId, string memberEmail, string roleId)
    {
        if (string.IsNullOrWhiteSpace(memberEmail))
        {
            Console.WriteLine("[SyncRoleAsync] Skipped — memberEmail is empty.");
            return;
        }

        // Checked after the email, so an empty email is the message logged when both are empty.
        if (string.IsNullOrWhiteSpace(roleId))
        {
            Console.WriteLine("[SyncRoleAsync] Skipped — roleId is empty.");
            return;
        }

        var request = new
        {
            MemberId    = memberId,
            RoleId      = roleId,
            MemberEmail = memberEmail,
        };

        try
        {
            // The same endpoint that SyncPendingAffiliateAdminRolesAsync posts to, but with a
            // member-keyed body.
            var response = await _http
                .PostAsJsonAsync(
                    $"{_baseUrl}/AffiliateAdminRole/SyncFederationAssignedAffiliateAdminRole",
                    request)
                .ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[SyncRoleAsync] Failed ({(int)response.StatusCode}): {body}");
                return;
            }

            Console.WriteLine($"[SyncRoleAsync] Role {roleId} synced for member {memberId} / {memberEmail}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SyncRoleAsync] Exception: {ex.Message}");
        }
    }

    // ── Call API to bulk sync pending admin roles after user registers ──────
    public async Task SyncPendingAffiliateAdminRolesAsync(string userEmail)
    {
        if (string.IsNullOrWhiteSpace(userEmail))
        {
            Console.WriteLine("[SyncPendingRolesAsync] Skipped — userEmail is empty.");
            return;
        }

        // Carries UserEmail and RoleId but no MemberId or MemberEmail, unlike the SyncRoleAsync
        // body sent to the same URL.
        var request = new
        {
            UserEmail = userEmail,
            RoleId    = AffiliateAdminRoleId,
        };

        try
        {
            var response = await _http
                .PostAsJsonAsync(
                    $"{_baseUrl}/AffiliateAdminRole/SyncFederationAssignedAffiliateAdminRole",
                    request)
                .ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[SyncPendingRolesAsync] Failed ({(int)response.StatusCode}): {body}");
                return;
            }

            Console.WriteLine($"[SyncPendingRolesAsync] Pending roles synced for {userEmail}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SyncPendingRolesAsync] Exception: {ex.Message}");
        }
    }

    // ── Bulk sync pending member roles in the database after user registers ─
    public async Task SyncPendingMemberRolesAsync(string userEmail, string connectionString)
    {
        if (string.IsNullOrWhiteSpace(userEmail))
        {
            Console.WriteLine("[SyncPendingMemberRolesAsync] Skipped — userEmail is empty.");
            return;
        }

        if (string.IsNullOrWhiteSpace(connectionString))
        {
            Console.WriteLine("[SyncPendingMemberRolesAsync] Skipped — connectionString is empty.");
            return;
        }

        try
        {
            // One connection serves every command below and is disposed on every exit from the
            // try, including the early returns.
            await using var conn = new SqlConnection(connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            // Find all unsynced member roles from the view
            var roles = new List<(int Id, string RoleId)>();

            // A NULL IsSynced counts as pending, the same as 0.
            await using (var roleCmd = new SqlCommand(@"
                    SELECT mr.SqlServerMemberRoleId, mr.RoleId
                    FROM   vw_SqlServerMemberRoles mr
                    WHERE  mr.MemberEmail = @email
                      AND  (mr.IsSynced = 0 OR mr.IsSynced IS NULL)", conn))
            {
                roleCmd.Parameters.AddWithValue("@email", userEmail);

                await using (var roleReader = await roleCmd.ExecuteReaderAsync().ConfigureAwait(false))
                {
                    // The first column must be an int and the second a string; other column types
                    // throw, and the catch below rethrows them.
                    while (await roleReader.ReadAsync().ConfigureAwait(false))
                        roles.Add((roleReader.GetInt32(0), roleReader.GetString(1)));
                }
            }

            // Returning here skips the user lookup entirely when nothing is pending.
            if (roles.Count == 0)
            {
                Console.WriteLine($"[SyncPendingMemberRolesAsync] No pending roles for {userEmail}.");
                return;
            }

            // Get user ID from AspNetUsers
            string? userId = null;
            await using (var userCmd = new SqlCommand(
                "SELECT Id FROM AspNetUsers WHERE NormalizedEmail = @email", conn))
            {
                userCmd.Parameters.AddWithValue("@email", userEmail.ToUpperInvariant());
                // The "as string" cast gives null both when no row matches and when Id is DBNull,
                // and the next check handles both.
                userId = await userCmd.ExecuteScalarAsync().ConfigureAwait(false) as string;
            }

            if (string.IsNullOrWhiteSpace(userId))
            {
                Console.WriteLine($"[SyncPendingMemberRolesAsync] No AspNetUsers record found for {userEmail}.");
                return;
            }

            // Insert each role and mark as synced
            foreach (var (recordId, roleId) in roles)
            {
                // Insert into AspNetUserRoles if not already present
                await using (var insertCmd = new SqlCommand(@"
                        IF NOT EXISTS (
                            SELECT 1 FROM AspNetUserRoles
                            WHERE  UserId = @userId AND RoleId = @roleId)
                        INSERT INTO AspNetUserRoles (UserId, RoleId)
                        VALUES (@userId, @roleId)", conn))
                {
                    insertCmd.Parameters.AddWithValue("@userId", userId);
                    insertCmd.Parameters.AddWithValue("@roleId", roleId);
                    // The IF NOT EXISTS guard means a second pending row for the same role inserts
                    // nothing, yet its row is still marked synced. No transaction wraps these
                    // commands, so if an error stops the loop, roles already processed stay
                    // inserted and marked, and the rest stay pending for a later call.
                    await insertCmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                }

                // Mark pending record as synced
                await using (var updateCmd = new SqlCommand(
                    "UPDATE SqlServerMemberRoles SET IsSynced = 1 WHERE SqlServerMemberRoleId = @id", conn))
                {
                    updateCmd.Parameters.AddWithValue("@id", recordId);
                    // Writes to the SqlServerMemberRoles table, while the pending rows were read
                    // from the vw_SqlServerMemberRoles view; matching relies on
                    // SqlServerMemberRoleId.
                    await updateCmd.ExecuteNonQueryAsync().ConfigureAwait(false);
                }

                Console.WriteLine($"[SyncPendingMemberRolesAsync] Assigned role {roleId} to user {userId}.");
            }

            Console.WriteLine($"[SyncPendingMemberRolesAsync] Completed — {roles.Count} role(s) synced for {userEmail}.");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SyncPendingMemberRolesAsync] Exception: {ex.Message}\n{ex}");
            // The error is logged with its full stack and then rethrown, so callers of this method
            // do see failures.
            throw;
        }
    }
}
