/*
 * Keeps member-role assignments in step between this client, a remote member-role web API and a
 * SQL Server identity database. Reads go to the API with a bearer token from the auth service.
 * Writes post JSON to the same API, each under a timeout taken from configuration. A separate path
 * copies pending rows from SqlServerMemberRoles into AspNetUserRoles directly over a SqlConnection
 * and flags them synced. Failures during requests and queries are caught inside the methods and
 * written to the console, so callers get an empty list or a completed task instead.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Polly;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// One instance shares a single HttpClient, base URL, timeout and retry policy across all its
/// calls, and keeps no other state between calls.
/// </summary>
public class SqlServerMemberRoleService : ISqlServerMemberRoleService
{
    private readonly HttpClient _httpClient;
    private readonly IAuthService _authService;
    /// <summary>
    /// Root that each endpoint path is appended to, read from Api:BaseUrl, with a built-in default
    /// when that key is absent.
    /// </summary>
    private readonly string _baseUrl;
    /// <summary>
    /// Seconds allowed per request, used by each method that builds a CancellationTokenSource.
    /// </summary>
    private readonly int _timeoutSeconds;
    /// <summary>
    /// Used only by the parameterless role read; the constructor decides which outcomes it retries.
    /// </summary>
    private readonly Polly.Retry.AsyncRetryPolicy<HttpResponseMessage> _retryPolicy;

    public SqlServerMemberRoleService(HttpClient http, IConfiguration config, IAuthService authService)
    {
        _httpClient = http;
        _authService = authService;
        _baseUrl = config.GetSection("Api")["BaseUrl"] ?? "https://www.almetor.example/api";
        // A missing or non-numeric Timeouts:ApiRequestSeconds gives 60. Any other value is used as
        // it stands, so 0 would cancel each request at once.
        _timeoutSeconds = int.TryParse(config["Timeouts:ApiRequestSeconds"], out var t) ? t : 60;

        // Retries any non-success status except 401 and 400, because resending the same request
        // would not change those answers, and also retries transport errors and timeouts. Attempts
        // are numbered from 1, so the waits are 2, 4 and 8 seconds: one call makes at most four
        // sends over about 14 seconds of waiting, and the last outcome is handed back. The empty
        // onRetry handler means retries leave no trace in the log.
        _retryPolicy = Policy
            .HandleResult<HttpResponseMessage>(r =>
                !r.IsSuccessStatusCode
                && r.StatusCode != HttpStatusCode.Unauthorized
                && r.StatusCode != HttpStatusCode.BadRequest)
            .Or<HttpRequestException>()
            .Or<TaskCanceledException>()
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                onRetry: (outcome, timespan, retryCount, context) => { });
    }

    /// <summary>
    /// Fetches the roles of one member, escaping the email so characters such as + or &amp; survive
    /// in the query string. Any failure yields an empty array, including a non-success status that
    /// EnsureSuccessStatusCode turns into an exception.
    /// </summary>
    public async Task<IEnumerable<SqlServerMemberRoleView>> GetSqlServerMemberRolesFromApiAsync(string sqlServerUserEmail)
    {
        // Only the roles of this user are asked for, with the bearer token as the overload
        // without an email sends it.
        var apiUrl = $"{_baseUrl}/MemberRole/GetMemberRoles?memberEmail={Uri.EscapeDataString(sqlServerUserEmail)}";
        try
        {
            // The token source bounds only the send; reading the body afterwards is not tied to
            // it.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            using var request = new HttpRequestMessage(HttpMethod.Get, apiUrl);
            // A token is requested on each call and set on this request only, so the shared
            // HttpClient's default headers stay untouched.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _authService.GetTokenAsync());
            var response = await _httpClient.SendAsync(request, cts.Token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            // A JSON body of null deserializes to null, which becomes an empty list. Default
            // serializer options match property names case-sensitively.
            return JsonSerializer.Deserialize<List<SqlServerMemberRoleView>>(json) ?? new();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[GetMemberRoles] Error: {ex.Message}");
            return Array.Empty<SqlServerMemberRoleView>();
        }
    }

    /// <summary>
    /// Fetches member roles without filtering by email, through the retry policy. A blank token
    /// ends the call before any request is sent.
    /// </summary>
    public async Task<IEnumerable<SqlServerMemberRoleView>> GetSqlServerMemberRolesFromApiAsync()
    {
        try
        {
            var apiUrl = $"{_baseUrl}/MemberRole/GetMemberRoles";
            var token = await _authService.GetTokenAsync();
            if (string.IsNullOrWhiteSpace(token))
            {
                Console.WriteLine("[SqlServerMemberRoleService] WARNING: No token available during GetSqlServerMemberRolesFromApiAsync()");
                return new List<SqlServerMemberRoleView>();
            }

            Console.WriteLine("[SqlServerMemberRoleService] Token retrieved successfully. Fetching member roles from API...");

            var response = await _retryPolicy.ExecuteAsync(() =>
            {
                // A new HttpRequestMessage is built on each attempt because HttpClient will not
                // send the same message instance twice.
                var request = new HttpRequestMessage(HttpMethod.Get, apiUrl);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return _httpClient.SendAsync(request);
            });
            if (response.IsSuccessStatusCode)
            {
                var json = await response.Content.ReadAsStringAsync();
                var memberRoles = JsonSerializer.Deserialize<List<SqlServerMemberRoleView>>(json);
                // Null from the deserializer counts as zero here and is returned as an empty
                // collection below.
                var count = memberRoles?.Count ?? 0;
                Console.WriteLine($"[SqlServerMemberRoleService] Successfully fetched {count} member roles from API");
                return memberRoles ?? [];
            }

            // Reached with a 400 or 401, which are not retried, or with the response left after
            // the last failed retry.
            Console.WriteLine($"[SqlServerMemberRoleService] Failed to get member roles: {response.StatusCode}");
            return new List<SqlServerMemberRoleView>();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SqlServerMemberRoleService] Error: {ex.Message}");
            return new List<SqlServerMemberRoleView>();
        }
    }

    /// <summary>
    /// Copies this member's pending role rows into AspNetUserRoles and flags each one synced. A
    /// blank email returns before any connection opens, and an email with no AspNetUsers row
    /// returns after the lookup.
    /// </summary>
    public async Task SyncPendingMemberRolesToAspNetUserRolesAsync(string memberEmail, string connectionString)
    {
        if (string.IsNullOrWhiteSpace(memberEmail))
        {
            Console.WriteLine("[SyncPendingMemberRoles] Skipped — memberEmail is empty.");
            return;
        }
        try
        {
            await using var conn = new SqlConnection(connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            string? userId = null;
            await using (var userCmd = conn.CreateCommand())
            {
                userCmd.CommandText = "SELECT TOP 1 Id FROM AspNetUsers WHERE Email = @email";
                userCmd.Parameters.AddWithValue("@email", memberEmail);
                // ExecuteScalarAsync gives null when no row matches, and the as cast also gives
                // null for a non-string Id, so both cases stop at the next check.
                userId = (await userCmd.ExecuteScalarAsync().ConfigureAwait(false)) as string;
            }

            if (string.IsNullOrWhiteSpace(userId))
            {
                Console.WriteLine($"[SyncPendingMemberRoles] No AspNetUsers record found for {memberEmail}.");
                return;
            }

            // All pending rows are read into memory first because the open data reader must be
            // closed before other commands run on the same connection.
            var unsynced = new List<(int SqlServerMemberRoleId, string RoleId)>();
            await using (var roleCmd = conn.CreateCommand())
            {
                roleCmd.CommandText = @"
                        SELECT SqlServerMemberRoleId, RoleId
                        FROM SqlServerMemberRoles
                        WHERE MemberEmail = @email AND IsSynced = 0";
                roleCmd.Parameters.AddWithValue("@email", memberEmail);

                await using var rdr = await roleCmd.ExecuteReaderAsync().ConfigureAwait(false);
                while (await rdr.ReadAsync().ConfigureAwait(false))
                    unsynced.Add((rdr.GetInt32(0), rdr.GetString(1)));
            }

            if (unsynced.Count == 0)
            {
                Console.WriteLine($"[SyncPendingMemberRoles] No unsynced roles found for {memberEmail}.");
                return;
            }

            // Each row is handled on its own, with no enclosing transaction. If an error stops the
            // loop after an insert but before that row is marked, the row stays IsSynced = 0 and
            // the next run reaches it again, where the IF NOT EXISTS guard keeps AspNetUserRoles
            // from getting a second copy.
            foreach (var (sqlServerMemberRoleId, roleId) in unsynced)
            {
                // Insert role assignment — skip if already present
                await using (var upd = conn.CreateCommand())
                {
                    // Example: two pending rows with the same RoleId both reach here. The first
                    // inserts the pair, the second finds it present and inserts nothing, and both
                    // are still marked synced below.
                    upd.CommandText = @"
                            IF NOT EXISTS (
                                SELECT 1 FROM AspNetUserRoles
                                WHERE UserId = @userId AND RoleId = @roleId
                            )
                            INSERT INTO AspNetUserRoles (UserId, RoleId)
                            VALUES (@userId, @roleId)";
                    upd.Parameters.AddWithValue("@userId", userId);
                    upd.Parameters.AddWithValue("@roleId", roleId);
                    await upd.ExecuteNonQueryAsync().ConfigureAwait(false);
                }

                // Mark as synced
                await using (var mark = conn.CreateCommand())
                {
                    // Marks by primary key, so only the row just processed changes.
                    mark.CommandText = @"
                            UPDATE SqlServerMemberRoles
                            SET IsSynced = 1
                            WHERE SqlServerMemberRoleId = @id";
                    mark.Parameters.AddWithValue("@id", sqlServerMemberRoleId);
                    await mark.ExecuteNonQueryAsync().ConfigureAwait(false);
                }

                Console.WriteLine($"[SyncPendingMemberRoles] Assigned RoleId {roleId} to user {userId}.");
            }
        }
        catch (Exception ex)
        {
            // Any SQL error ends the whole sync, while rows handled before it keep their changes.
            Console.WriteLine($"[SyncPendingMemberRoles] Exception: {ex.Message}");
        }
    }


    /// <summary>
    /// Asks the API to add a role for a new member by posting only the member id, leaving the
    /// choice of role to the server. Failures are logged and the task still completes normally.
    /// </summary>
    public async Task AddMemberRoleAsync(int newMemberId)
    {
        var apiUrl = $"{_baseUrl}/MemberRole/AddMemberRole";
        var dto = new
        {
            MemberId = newMemberId
        };

        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            // PostAsJsonAsync serializes the anonymous object with web defaults, so the property
            // goes out camel-cased as memberId.
            var response = await _httpClient.PostAsJsonAsync(apiUrl, dto, cts.Token).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[AddMemberRoleAsync] Failed ({(int)response.StatusCode}): {msg}");
                return;
            }

            // 👇 Success — but don't wait for anything else
            Console.WriteLine($"[AddMemberRoleAsync] Role added for MemberId={newMemberId}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AddMemberRoleAsync] Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Single-row form of UpsertMemberRolesAsync, wrapped in a one-element array so both share the
    /// same split and post logic.
    /// </summary>
    public async Task UpsertMemberRoleAsync(SqliteMemberRole sqliteMemberRole)
    {
        await SyncMemberRolesFromSqliteAsync(new[] { sqliteMemberRole }).ConfigureAwait(false);
    }

    public async Task UpsertMemberRolesAsync(IEnumerable<SqliteMemberRole> sqliteMemberRoles)
    {
        await SyncMemberRolesFromSqliteAsync(sqliteMemberRoles).ConfigureAwait(false);
    }

    /// <summary>
    /// Splits rows by IsDelete. Each flagged row is removed with its own DeleteMemberRoleAsync
    /// call, awaited in order, and then all remaining rows go in one POST. Example: five rows with
    /// two flagged give two delete requests followed by one sync request carrying three rows.
    /// </summary>
    private async Task SyncMemberRolesFromSqliteAsync(IEnumerable<SqliteMemberRole> sqliteMemberRoles)
    {
        // The input is enumerated once here, so a lazy sequence is not re-run by the two filters
        // below.
        var roles = sqliteMemberRoles.ToList();
        if (roles.Count == 0)
            return;

        // Separate roles that must be deleted from ones that need upsert
        var toDelete = roles.Where(r => r.IsDelete == true).ToList();
        // The two filters together cover every row once, since a row's IsDelete either equals true
        // or does not.
        var toUpsert = roles.Where(r => r.IsDelete != true).ToList();

        // Handle deletions first
        foreach (var role in toDelete)
            await DeleteMemberRoleAsync(role.MemberId, role.RoleId).ConfigureAwait(false);

        // A batch made only of deletions sends no sync request.
        if (toUpsert.Count == 0)
            return;

        var apiUrl = $"{_baseUrl}/MemberRole/SyncMemberRolesFromSqlite";
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            // Flagged rows never reach the sync endpoint. A delete that fails was already logged
            // inside DeleteMemberRoleAsync and does not stop this post.
            var response = await _httpClient.PostAsJsonAsync(apiUrl, toUpsert, cts.Token).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[SyncMemberRolesFromSqliteAsync] Failed ({(int)response.StatusCode}): {msg}");
                return;
            }

            Console.WriteLine($"[SyncMemberRolesFromSqliteAsync] Synced {toUpsert.Count} role(s).");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SyncMemberRolesFromSqliteAsync] Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Removes the Umpire role for one member through the shared DeleteMemberRole endpoint, with
    /// the role id fixed in the body.
    /// </summary>
    public async Task DeleteUmpireMemberRoleAsync(int memberId)
    {
        var apiUrl = $"{_baseUrl}/MemberRole/DeleteMemberRole";

        var deleteDto = new
        {
            MemberId = memberId,
            RoleId = "637B527B-2E04-4798-8D48-7D78F38138A5", // RoleId for Umpire = 637B527B-2E04-4798-8D48-7D78F38138A5, TechTable = 9722F9A2-AF8D-4251-A651-803BA2BEA110
            IsDelete = true
        };

        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            var response = await _httpClient.PostAsJsonAsync(apiUrl, deleteDto, cts.Token).ConfigureAwait(false);

            // The 404 test comes before the general status test; in the other order, a missing
            // role would be logged as a failure with its response body.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // No role found to delete — treat as a no-op
                Console.WriteLine($"[DeleteUmpireMemberRoleAsync] No Umpire role found for MemberId={memberId} — nothing to delete.");
                return;
            }

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[DeleteUmpireMemberRoleAsync] Failed ({(int)response.StatusCode}): {msg}");
                return;
            }

            Console.WriteLine($"[DeleteUmpireMemberRoleAsync] Umpire role deleted for MemberId={memberId}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[DeleteUmpireMemberRoleAsync] Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Same request as the Umpire delete but with the TechTable role id in the body. The endpoint
    /// is posted to, not called with DELETE.
    /// </summary>
    public async Task DeleteTechTableMemberRoleAsync(int memberId)
    {
        var apiUrl = $"{_baseUrl}/MemberRole/DeleteMemberRole";

        var deleteDto = new
        {
            MemberId = memberId,
            RoleId = "9722F9A2-AF8D-4251-A651-803BA2BEA110", // RoleId for TechTable = 9722F9A2-AF8D-4251-A651-803BA2BEA110
            IsDelete = true
        };

        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            var response = await _httpClient.PostAsJsonAsync(apiUrl, deleteDto, cts.Token).ConfigureAwait(false);

            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // No role found to delete — treat as a no-op
                Console.WriteLine($"[DeleteTechTableMemberRoleAsync] No TechTable role found for MemberId={memberId} — nothing to delete.");
                return;
            }

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[DeleteTechTableMemberRoleAsync] Failed ({(int)response.StatusCode}): {msg}");
                return;
            }

            Console.WriteLine($"[DeleteTechTableMemberRoleAsync] TechTable role deleted for MemberId={memberId}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[DeleteTechTableMemberRoleAsync] Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// General form of the two fixed-role deletes, taking any role id;
    /// SyncMemberRolesFromSqliteAsync calls it once per flagged row. The body carries IsDelete =
    /// true alongside the ids.
    /// </summary>
    public async Task DeleteMemberRoleAsync(int memberId, string roleId)
    {
        var apiUrl = $"{_baseUrl}/MemberRole/DeleteMemberRole";

        var deleteDto = new
        {
            MemberId = memberId,
            RoleId = roleId,
            IsDelete = true
        };

        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds));
            var response = await _httpClient.PostAsJsonAsync(apiUrl, deleteDto, cts.Token).ConfigureAwait(false);

            // Callers cannot tell this case from a successful delete, because only the log line
            // differs and nothing is thrown.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                Console.WriteLine($"[DeleteMemberRoleAsync] No role '{roleId}' found for MemberId={memberId} — nothing to delete.");
                return;
            }

            if (!response.IsSuccessStatusCode)
            {
                var msg = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Console.WriteLine($"[DeleteMemberRoleAsync] Failed ({(int)response.StatusCode}): {msg}");
                return;
            }

            Console.WriteLine($"[DeleteMemberRoleAsync] Role '{roleId}' deleted for MemberId={memberId}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[DeleteMemberRoleAsync] Exception: {ex.Message}");
        }
    }
}
