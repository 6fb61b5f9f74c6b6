/*
 * Keeps a local SQLite copy of member-role rows. Reads go through the generic CRUD helper or the
 * EF Core context, and the whole table can be rebuilt from the rows the SQL Server service fetches
 * from its API. Local changes (add, upsert, soft delete) are written straight to the SQLite
 * context. Upsert and delete set SyncRequired, and GetMemberRolesSyncRequiredAsync later returns
 * those rows for pushing back. Deletion only sets IsDelete, so most readers filter on IsDelete !=
 * true; the sync-required query also returns soft-deleted rows.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite;

/// <summary>
/// Service for SqliteMemberRole database operations
/// </summary>
public class SqliteMemberRoleService : ISqliteMemberRoleService
{
    /// <summary>
    /// The context serves direct queries and saves, while the CRUD helper serves bulk reads and the
    /// table rebuild.
    /// </summary>
    private readonly SqliteDbContext _dbContext;
    private readonly ISqlServerMemberRoleService _sqlServerMemberRoleService;
    private readonly SqliteCrudService<SqliteMemberRole> _crudService;
    private readonly MapperService _mapperService;

    public SqliteMemberRoleService(SqliteDbContext dbContext,
                                   ISqlServerMemberRoleService sqlServerMemberRoleService,
                                   SqliteCrudService<SqliteMemberRole> crudService,
                                   MapperService mapperService)
    {
        _dbContext = dbContext;
        _sqlServerMemberRoleService = sqlServerMemberRoleService;
        _crudService = crudService;
        _mapperService = mapperService;
    }

    /// <summary>
    /// Get member roles by member and role ID
    /// </summary>
    public async Task<IEnumerable<SqliteMemberRole>> GetSqliteMemberRolesAsync(int memberId, string roleId)
    {
        // The filter runs on what GetAllAsync returns. IsDelete != true keeps rows whose flag is
        // false or null, and ToList hands the caller a fixed snapshot.
        var memberRoles = await _crudService.GetAllAsync().ConfigureAwait(false);

        return memberRoles
            .Where(mr => mr.MemberId == memberId &&
                        mr.RoleId == roleId &&
                        mr.IsDelete != true)
            .ToList();
    }

    /// <summary>
    /// Get all member roles
    /// </summary>
    public async Task<IEnumerable<SqliteMemberRole>> GetSqliteMemberRolesAsync()
    {
        // This is the same soft-delete filter without the member and role match.
        var memberRoles = await _crudService.GetAllAsync().ConfigureAwait(false);

        return memberRoles
            .Where(mr => mr.IsDelete != true)
            .ToList();
    }

    /// <summary>
    /// Load member roles from SQL Server and sync to SQLite
    /// </summary>
    public async Task<IEnumerable<SqliteMemberRole>> LoadSqliteMemberRolesFromSqlServerAsync()
    {
        // The catch logs the message and rethrows with a bare throw, so callers get the original
        // exception and stack trace.
        try
        {
            System.Console.WriteLine("[LoadSqliteMemberRolesFromSqlServerAsync] Starting member role sync from SQL Server...");

            var webMemberRoles = await _sqlServerMemberRoleService.GetSqlServerMemberRolesFromApiAsync().ConfigureAwait(false);
            // The API result is materialised once, so the count and the sync use the same rows.
            var webMemberRolesList = webMemberRoles.ToList();

            System.Console.WriteLine($"[LoadSqliteMemberRolesFromSqlServerAsync] Received {webMemberRolesList.Count} member roles from API");

            // Recreate the table and sync the data
            var sqliteMemberRoles = await _crudService.RecreateAndSyncSqliteFromSqlServerAsync<SqlServerMemberRoleView, SqliteMemberRole>(
                webMemberRolesList,
                s => _mapperService.MapSqlToSqliteMemberRole(s)
                ).ConfigureAwait(false);

            // This list is built only so its count can be logged.
            var sqliteMemberRolesList = sqliteMemberRoles.ToList();
            System.Console.WriteLine($"[LoadSqliteMemberRolesFromSqlServerAsync] Successfully synced {sqliteMemberRolesList.Count} member roles into SQLite");

            return sqliteMemberRoles;
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"[LoadSqliteMemberRolesFromSqlServerAsync] ERROR: {ex.Message}");
            throw;
        }
    }

    /// <summary>
    /// Add a new member role
    /// </summary>
    public async Task<bool> AddMemberRoleAsync(int memberId, string roleName)
    {
        // Convert RoleName to RoleId
        var roleId = await _dbContext.SqliteRoles
            .Where(r => r.RoleName == roleName)
            .Select(r => r.RoleId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        await GetSqliteMemberRolesAsync(memberId, roleId).ConfigureAwait(false);

        // Only failures from AddAsync become false. The role lookup above runs outside the try, so
        // its exceptions still propagate.
        try
        {
            // SyncRequired is not assigned here, unlike in the upsert and delete paths.
            var newMemberRole = new SqliteMemberRole
            {
                MemberId = memberId,
                RoleId = roleId,
                IsDelete = false
            };

            await _crudService.AddAsync(newMemberRole).ConfigureAwait(false);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Get distinct role names for a member by email
    /// </summary>
    public async Task<IEnumerable<string>> GetRolesByEmailAsync(string email)
    {
        // A null email throws here, before any query runs. Surrounding spaces are removed and
        // letters upper-cased, and the column is upper-cased in the query, so casing differences
        // do not block a match.
        var normalizedEmail = email.Trim().ToUpperInvariant();

        // Rows with no email or an empty role name are skipped. Distinct collapses a role held
        // through several rows into one name.
        return await _dbContext.SqliteMemberRoles
            .Where(mr => mr.MemberEmail != null
                      && mr.MemberEmail.ToUpper() == normalizedEmail
                      && mr.IsDelete != true
                      && !string.IsNullOrEmpty(mr.RoleName))
            .Select(mr => mr.RoleName!)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Get member roles that require SQL Server sync
    /// </summary>
    public async Task<IEnumerable<SqliteMemberRole>> GetMemberRolesSyncRequiredAsync()
    {
        // There is no IsDelete filter here, so soft-deleted rows awaiting sync are returned too.
        return await _dbContext.SqliteMemberRoles
            .Where(mr => mr.SyncRequired == true)
            .ToListAsync()
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Update a member role
    /// </summary>
    public async Task UpdateMemberRoleAsync(SqliteMemberRole memberRole)
    {
        // Update marks the entity as modified so the full row is written by its key. SyncRequired
        // is left as the caller set it.
        _dbContext.SqliteMemberRoles.Update(memberRole);
        await _dbContext.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Upsert a member role (Insert or Update)
    /// </summary>
    public async Task UpsertMemberRoleAsync(SqliteMemberRole memberRole)
    {
        // The match is on the MemberId and RoleId pair, not the primary key; if several rows share
        // the pair, only the first is updated.
        var existing = await _dbContext.SqliteMemberRoles
            .FirstOrDefaultAsync(s => s.MemberId == memberRole.MemberId && s.RoleId == memberRole.RoleId);

        if (existing == null)
        {
            // The incoming key value is discarded, so the row is inserted rather than matched to
            // an existing key.
            memberRole.SqliteMemberRoleId = 0; // Ensure new entity
            memberRole.SyncRequired = true;
            _dbContext.SqliteMemberRoles.Add(memberRole);
        }
        else
        {
            // The descriptive fields are copied onto the tracked row, whose key stays as stored.
            // Both branches end with SyncRequired true.
            existing.RoleName = memberRole.RoleName;
            existing.MemberCode = memberRole.MemberCode;
            existing.MemberName = memberRole.MemberName;
            existing.MemberSurname = memberRole.MemberSurname;
            existing.MemberEmail = memberRole.MemberEmail;
            existing.IsDelete = memberRole.IsDelete;
            existing.SyncRequired = true;
        }
        await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Delete a member role (soft delete)
    /// </summary>
    async Task ISqliteMemberRoleService.DeleteMemberRoleAsync(int memberId, string roleId)
    {
        // This is an explicit interface implementation, so it can only be called through
        // ISqliteMemberRoleService. Rows already deleted match too and are flagged for sync again.
        var entries = await _dbContext.SqliteMemberRoles
            .Where(mr => mr.MemberId == memberId && mr.RoleId == roleId)
            .ToListAsync()
            .ConfigureAwait(false);

        // When nothing matches, no save happens and no error is raised.
        if (entries.Count > 0)
        {
            foreach (var entry in entries)
            {
                entry.IsDelete = true;
                entry.SyncRequired = true;
            }

            _dbContext.SqliteMemberRoles.UpdateRange(entries);
            await _dbContext.SaveChangesAsync().ConfigureAwait(false);

            foreach (var entry in entries)
            {
                // After saving, the rows are detached so the context stops tracking them. A later
                // Update with another instance of the same key then does not collide with these.
                _dbContext.Entry(entry).State = EntityState.Detached;
            }
        }
    }
}
