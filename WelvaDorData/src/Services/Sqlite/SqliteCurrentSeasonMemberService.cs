using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Models;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;

namespace WelvaDor.Data.Services.Sqlite;

/// <summary>
/// Service to manage Sqlite Current Season Members.
/// </summary>
public class SqliteCurrentSeasonMemberService : ISqliteCurrentSeasonMemberService
{
    /// <summary>
    /// Service to manage SQL Server Current Season Members.
    /// </summary>
    private readonly ISqlServerCurrentSeasonMemberService _sqlServerCurrentSeasonMemberService;

    /// <summary>
    /// Service to manage Sqlite Current Season Members.
    /// </summary>
    private readonly SqliteCrudService<SqliteCurrentSeasonMember> _crudSqliteCurrentSeasonMemberService;

    /// <summary>
    /// Service to manage Sqlite Affiliate League Members.
    /// </summary>
    private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;

    /// <summary>
    /// Service to map between SQL Server and Sqlite entities.
    /// </summary>
    private readonly MapperService _mapperService;

    /// <summary>
    /// Service interface for current season members.
    /// </summary>
    private readonly ISqliteCurrentSeasonMemberService _currentSeasonMemberService;

    /// <summary>
    /// Constructor for SqliteCurrentSeasonMemberService.
    /// </summary>
    /// <param name="sqlServerCurrentSeasonMemberService">The SQL Server Current Season Member service.</param>
    /// <param name="crudSqliteCurrentSeasonMemberService">The Sqlite CRUD service for Current Season Members.</param>
    /// <param name="sqliteAffiliateLeagueMemberService">The Sqlite Affiliate League Member service.</param>
    /// <param name="mapperService">The mapper service.</param>
    public SqliteCurrentSeasonMemberService(
        ISqlServerCurrentSeasonMemberService sqlServerCurrentSeasonMemberService,
        SqliteCrudService<SqliteCurrentSeasonMember> crudSqliteCurrentSeasonMemberService,
        ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
        MapperService mapperService)
    {
        _sqlServerCurrentSeasonMemberService = sqlServerCurrentSeasonMemberService;
        _crudSqliteCurrentSeasonMemberService = crudSqliteCurrentSeasonMemberService;
        _sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
        _mapperService = mapperService;

        // Both collections are created once and exposed through get-only properties. Anything
        // bound to them keeps the same instance, and the lookups change their contents in place.
        Members = new();
        AffiliateMembers = new();
    }

    /// <summary>
    /// Loads <see cref="SqliteCurrentSeasonMember"/> instances from the SQL Server via the API and syncs to SQLite.
    /// </summary>
    /// <returns>A collection of <see cref="SqliteCurrentSeasonMember"/> instances.</returns>
    /// <exception cref="Exception">Thrown when an error occurs during the operation.</exception>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>> LoadSqliteCurrentSeasonMembersFromSqlServerAsync()
    {
        try
        {
            Console.WriteLine("=== Starting LoadSqliteCurrentSeasonMembersFromSqlServerAsync ===");
            
            // ConfigureAwait(false) lets the rest of the method continue without returning to the
            // calling context. Nothing after the await here touches UI-bound state.
            var sqlServer = await _sqlServerCurrentSeasonMemberService
                .GetSqlServerCurrentSeasonMembersFromApiAsync()
                .ConfigureAwait(false);

            // Count on a null result is avoided by the null-conditional, which logs 0. The null
            // case is then handled by the check below.
            Console.WriteLine($"Fetched {sqlServer?.Count() ?? 0} members from SQL Server");
            
            // A null or empty result from the server returns an empty sequence before any sync
            // runs, so the local store keeps its existing rows when the server has nothing.
            if (sqlServer == null || !sqlServer.Any())
            {
                Console.WriteLine("WARNING: No current season members returned from SQL Server");
                return Enumerable.Empty<SqliteCurrentSeasonMember>();
            }

            Console.WriteLine($"Starting SyncSqliteFromSqlServerAsync...");

            // The mapper lambda is applied to each server row, and the sync's result is what this
            // method returns.
            var sync = await _crudSqliteCurrentSeasonMemberService
                .SyncSqliteFromSqlServerAsync<SqlServerCurrentSeasonMember, SqliteCurrentSeasonMember>(
                    sqlServer,
                    s => _mapperService.MapSqlToSqliteCurrentSeasonMember(s))
                .ConfigureAwait(false);
            
            Console.WriteLine($"Successfully synced {sync?.Count() ?? 0} members to SQLite");
            return sync;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ERROR in LoadSqliteCurrentSeasonMembersFromSqlServerAsync: {ex.Message}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");
            // A bare throw rethrows the original exception with its stack trace, so callers still
            // see the failure after it has been logged.
            throw;
        }
    }

    /// <summary>
    /// Loads all current season members from the server and syncs them into the
    /// SqliteAllCurrentSeasonMember table. It returns an empty sequence when the server returns
    /// none.
    /// </summary>
    public async Task<IEnumerable<SqliteAllCurrentSeasonMember>> LoadSqliteAllCurrentSeasonMembersFromSqlServerAsync()
    {
        try
        {
            Console.WriteLine("=== Starting LoadSqliteACurrentSeasonMembersFromSqlServerAsync ===");

            var sqlServer = await _sqlServerCurrentSeasonMemberService
                .GetSqlServerCurrentSeasonMembersFromApiAsync()
                .ConfigureAwait(false);

            Console.WriteLine($"Fetched {sqlServer?.Count() ?? 0} members from SQL Server");

            if (sqlServer == null || !sqlServer.Any())
            {
                Console.WriteLine("WARNING: No current season members returned from SQL Server");
                return Enumerable.Empty<SqliteAllCurrentSeasonMember>();
            }

            Console.WriteLine($"Starting SyncSqliteFromSqlServerAsync...");

            // This uses the same fetch as LoadSqliteCurrentSeasonMembersFromSqlServerAsync but
            // maps each row to SqliteAllCurrentSeasonMember, so the two loaders fill different
            // local types from one server result.
            var sync = await _crudSqliteCurrentSeasonMemberService
                .SyncSqliteFromSqlServerAsync<SqlServerCurrentSeasonMember, SqliteAllCurrentSeasonMember>(
                    sqlServer,
                    s => _mapperService.MapSqlToSqliteAllCurrentSeasonMember(s))
                .ConfigureAwait(false);

            Console.WriteLine($"Successfully synced {sync?.Count() ?? 0} members to SQLite");
            return sync;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ERROR in LoadSqliteCurrentSeasonMembersFromSqlServerAsync: {ex.Message}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");
            throw;
        }
    }

    /// <summary>
    /// Loads <see cref="SqliteCurrentSeasonMember"/> instances from the SQL Server via the API and syncs to SQLite.
    /// </summary>
    /// <param name="associationFederationAffiliateIds">The affiliate identifiers of the admins.</param>
    /// <param name="calendarSeasonId">The calendar season identifier.</param>
    /// <returns>A collection of <see cref="SqliteCurrentSeasonMember"/> instances.</returns>
    /// <exception cref="Exception">Thrown when an error occurs during the operation.</exception>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>> LoadSqliteCurrentSeasonMemberAffiliateAdminsFromSqlServerAsync(
        IEnumerable<int> associationFederationAffiliateIds,
        int calendarSeasonId)
    {
        try
        {
            Console.WriteLine("=== Starting LoadSqliteCurrentSeasonMemberAffiliateAdminsFromSqlServerAsync ===");

            // Only members for the given affiliate ids and season are fetched, so the sync covers
            // only that subset of the server data.
            var sqlServer = await _sqlServerCurrentSeasonMemberService
                .GetCurrentSeasonMemberByAffiliateAdminsAsync(associationFederationAffiliateIds, calendarSeasonId)
                .ConfigureAwait(false);

            Console.WriteLine($"Fetched {sqlServer?.Count() ?? 0} members from SQL Server");

            if (sqlServer == null || !sqlServer.Any())
            {
                Console.WriteLine("WARNING: No current season members returned from SQL Server");
                return Enumerable.Empty<SqliteCurrentSeasonMember>();
            }

            Console.WriteLine($"Starting SyncSqliteFromSqlServerAsync...");

            var sync = await _crudSqliteCurrentSeasonMemberService
                .SyncSqliteFromSqlServerAsync<SqlServerCurrentSeasonMember, SqliteCurrentSeasonMember>(
                    sqlServer,
                    s => _mapperService.MapSqlToSqliteCurrentSeasonMember(s))
                .ConfigureAwait(false);

            Console.WriteLine($"Successfully synced {sync?.Count() ?? 0} members to SQLite");
            return sync;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ERROR in LoadSqliteCurrentSeasonMembersFromSqlServerAsync: {ex.Message}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");
            throw;
        }
    }

    /// <summary>
    /// Loads <see cref="SqliteCurrentSeasonMember"/> instances from the SQL Server for a specific season and syncs to SQLite.
    /// </summary>
    /// <param name="calendarSeasonId">The calendar season identifier.</param>
    /// <param name="userEmail">The email address of the logged in user.</param>
    /// <param name="userRole">The role of the logged in user.</param>
    /// <returns>A collection of <see cref="SqliteCurrentSeasonMember"/> instances.</returns>
    /// <exception cref="Exception">Thrown when an error occurs during the operation.</exception>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>?> LoadSqliteCurrentSeasonMembersFromSqlServerAsync(
        int calendarSeasonId,
        string userEmail,
        string userRole)
    {
        try
        {
            Console.WriteLine($"=== Starting LoadSqliteCurrentSeasonMembersFromSqlServerAsync (SeasonId: {calendarSeasonId}, Email: {userEmail}, Role: {userRole}) ===");
            
            var sqlServer = await _sqlServerCurrentSeasonMemberService
                .GetSqlServerMembersFromApiAsync(calendarSeasonId, userEmail, userRole)
                .ConfigureAwait(false);

            Console.WriteLine($"Fetched {sqlServer?.Count() ?? 0} members from SQL Server");
            
            if (sqlServer == null || !sqlServer.Any())
            {
                Console.WriteLine("WARNING: No current season members returned from SQL Server");
                return Enumerable.Empty<SqliteCurrentSeasonMember>();
            }

            // Only this overload calls RecreateAndSyncSqliteFromSqlServerAsync. The other loaders
            // call SyncSqliteFromSqlServerAsync, so a change to how the local table is rebuilt
            // belongs here and not in them.
            Console.WriteLine($"Starting RecreateAndSyncSqliteFromSqlServerAsync...");
            
            var sync = await _crudSqliteCurrentSeasonMemberService
                .RecreateAndSyncSqliteFromSqlServerAsync<SqlServerCurrentSeasonMember, SqliteCurrentSeasonMember>(
                    sqlServer,
                    s => _mapperService.MapSqlToSqliteCurrentSeasonMember(s))
                .ConfigureAwait(false);
            
            Console.WriteLine($"Successfully synced {sync?.Count() ?? 0} members to SQLite");
            return sync;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"ERROR in LoadSqliteCurrentSeasonMembersFromSqlServerAsync: {ex.Message}");
            Console.WriteLine($"Stack trace: {ex.StackTrace}");
            throw;
        }
    }

    /// <summary>
    /// Gets the current season members from Sqlite.
    /// </summary>
    /// <returns>An IEnumerable<SqliteCurrentSeasonMember> representing the data.</returns>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteCurrentSeasonMembersAsync()
    {
        var sqliteCurrentSeasonMembers = await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);

        return await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the current season members from Sqlite that belong to the given affiliates.
    /// </summary>
    /// <returns>An IEnumerable<SqliteCurrentSeasonMember> representing the data.</returns>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteCurrentSeasonMembersAsync(List<int> adminAffiliateIds)
    {
        var sqliteCurrentSeasonMembers = await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);

        // GetValueOrDefault turns a null affiliate id into 0, so members without an affiliate are
        // returned only when the list contains 0. An empty list returns no members.
        return sqliteCurrentSeasonMembers.Where(m => adminAffiliateIds.Contains(m.AssociationFederationAffiliateId.GetValueOrDefault()));
    }

    public ObservableCollection<SqliteCurrentSeasonMember> Members { get; }

    public ObservableCollection<SqliteCurrentSeasonMember> AffiliateMembers { get; }


    /// <summary>
    /// Gets the current season members for a specific affiliate from Sqlite.
    /// </summary>
    /// <param name="associationFederationAffiliateId">The ID of the affiliate to filter by.</param>
    /// <returns>An IEnumerable<SqliteCurrentSeasonMember> representing the filtered data.</returns>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteCurrentSeasonMembersAsync(int associationFederationAffiliateId)
    {
        // Clearing first makes AffiliateMembers hold only the affiliate asked for, not what was
        // added by an earlier call.
        AffiliateMembers.Clear();

        // This is a deferred LINQ query, not a list. It is enumerated once to fill
        // AffiliateMembers and again by whoever enumerates the returned value, so the filter and
        // sort run again each time.
        var relevantMembers = (await _crudSqliteCurrentSeasonMemberService.GetAllAsync())
            .Where(m => m.AssociationFederationAffiliateId == associationFederationAffiliateId)
            .OrderBy(m => m.AffiliateName)
            .ThenBy(m => m.MemberFullname);

        foreach (var member in relevantMembers)
        {
            AffiliateMembers.Add(member);
        }

        return relevantMembers;
    }

    /// <summary>
    /// Gets the current season members for a specific affiliate from Sqlite.
    /// </summary>
    /// <param name="associationFederationAffiliateId">The unique affiliate identifier to filter by.</param>
    /// <param name="genderId">The unique gender identifier that the league applies to.</param>
    /// <returns>An IEnumerable<SqliteCurrentSeasonMember> representing the filtered data.</returns>
    public async Task<IEnumerable<SqliteCurrentSeasonMember>> GetSqliteCurrentSeasonMembersNotInLeagueAsync(int associationFederationAffiliateId, int genderId)
    {
        // AffiliateMembers is shared with the other affiliate lookup, so each call replaces what
        // the last call left in it.
        AffiliateMembers.Clear();

        var sqliteCurrentSeasonMembers = await _crudSqliteCurrentSeasonMemberService.GetAllAsync();

        // The league members are those of the season the current-season members belong to.
        var affiliateMembersAlreadyInLeagueMembers = await _sqliteAffiliateLeagueMemberService.GetSqliteAffiliateLeagueMembersFromSqliteAsync(associationFederationAffiliateId, genderId, sqliteCurrentSeasonMembers.FirstOrDefault()?.CalendarSeasonId ?? 0);

        var adminAffiliateMembersAlreadyInLeagueMembers = affiliateMembersAlreadyInLeagueMembers.ToList();

        // Members must match both the affiliate and the gender, and not be in a league already.
        // The sort is by affiliate name, then by member full name.
        var relevantMembers = sqliteCurrentSeasonMembers
            .Where(m => m.AssociationFederationAffiliateId == associationFederationAffiliateId
            && m.GenderId == genderId
            && !adminAffiliateMembersAlreadyInLeagueMembers.Any(l => l.AffiliateMemberV1Id == m.AffiliateMemberV1Id))
            .OrderBy(m => m.AffiliateName)
            .ThenBy(m => m.MemberFullname);

        foreach (var member in relevantMembers)
        {
            AffiliateMembers.Add(member);
        }

        // As above, the returned query is deferred and is evaluated again when the caller
        // enumerates it.
        return relevantMembers;
    }

    /// <summary>
    /// Gets the current season members for a specific affiliate from Sqlite.
    /// </summary>
    public async Task<IEnumerable<SqliteAffiliateMember>?> GetSqliteAffiliateMemberAsync(int associationFederationAffiliateId)
    {
        // Get all current season members from Sqlite
        var sqliteCurrentSeasonMembers = await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);

        // Filter by affiliate ID
        var filteredMembers = sqliteCurrentSeasonMembers
            .Where(x => x.AssociationFederationAffiliateId == associationFederationAffiliateId
                     && x.IsActive == true);

        // Map to AffiliateMember using mapper service
        var affiliateMembers = filteredMembers.Select(x => _mapperService.MapSqliteCurrentSeasonMemberToAffiliateMember(x));

        // Select is deferred, so the mapper runs again every time the result is enumerated. Only
        // members whose IsActive is true are included; false and null are left out.
        return affiliateMembers;
    }

    /// <summary>
    /// Gets the member count per race from the Sqlite database.
    /// </summary>
    /// <returns>An IEnumerable<SqliteCurrentSeasonRaceCount> representing the race counts.</returns>
    public async Task<IEnumerable<SqliteCurrentSeasonRaceCount>> GetSqliteCurrentSeasonRaceCountAsync(int calendarSeasonId)
    {
        var sqliteCurrentSeasonMembers = await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);

        // Only members of the given season are counted. Members of other seasons in the store are
        // ignored.
        return sqliteCurrentSeasonMembers
            .Where(m => m.CalendarSeasonId == calendarSeasonId)
            .GroupBy(m => m.Race)
            .Select(g => new SqliteCurrentSeasonRaceCount
            {
                Race = g.Key ?? string.Empty,
                Count = g.Count()
            });
    }

    /// <summary>
    /// Gets the member count per race for a specific affiliate from the Sqlite database.
    /// </summary>
    /// <param name="calendarSeasonId">The calendar season identifier.</param>
    /// <param name="affiliateId">The ID of the affiliate to filter by.</param>
    /// <returns>An IEnumerable<SqliteCurrentSeasonRaceCount> representing the race counts.</returns>
    public async Task<IEnumerable<SqliteCurrentSeasonRaceCount>> GetSqliteCurrentSeasonRaceCountAsync(int calendarSeasonId, int affiliateId)
    {
        var sqliteCurrentSeasonMembers = await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);

        // Both the season and the affiliate must match. Members with a null affiliate id never
        // match, since the comparison is against a plain int.
        return sqliteCurrentSeasonMembers
            .Where(m => m.CalendarSeasonId == calendarSeasonId && m.AssociationFederationAffiliateId == affiliateId)
            .GroupBy(m => m.Race)
            .Select(g => new SqliteCurrentSeasonRaceCount
            {
                Race = g.Key ?? string.Empty,
                Count = g.Count()
            });
    }

    /// <summary>
    /// Gets a member by their ID.
    /// </summary>
    /// <param name="memberId">The member ID.</param>
    /// <returns>The SqliteCurrentSeasonMember if found; otherwise, null.</returns>
    public async Task<SqliteCurrentSeasonMember?> GetByIdAsync(int memberId)
    {
        // Returns null when no member has this id, as described in the returns note.
        return await _crudSqliteCurrentSeasonMemberService.GetByIdAsync(memberId).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets a member ID by federation member v1 ID.
    /// </summary>
    /// <param name="federationMemberV1Id">The federation member v1 ID.</param>
    /// <returns>The member ID if found; otherwise, null.</returns>
    public async Task<int?> GetByFederationMemberV1IdAsync(int federationMemberV1Id)
    {
        var members = await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);
        // Members with no FederationMemberV1Id are skipped. The first match in the order
        // GetAllAsync returns wins, and a missing match gives null rather than an exception.
        return members.FirstOrDefault(m =>
            m.FederationMemberV1Id.HasValue &&
            m.FederationMemberV1Id.Value == federationMemberV1Id)?.MemberId;
    }

    /// <summary>
    /// Gets a member by email address.
    /// </summary>
    /// <param name="email">The email address.</param>
    /// <returns>The SqliteCurrentSeasonMember if found; otherwise, null.</returns>
    public async Task<SqliteCurrentSeasonMember?> GetByEmailAsync(string email)
    {
        // A null, empty or whitespace email returns null without reading the store.
        if (string.IsNullOrWhiteSpace(email))
        {
            return null;
        }

        var normalizedEmail = email.Trim().ToLowerInvariant();
        var members = await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);
        // Each member matches on either Email or MemberEmail. The first member in store order that
        // matches either field is returned, even if a later member matches more closely.
        return members.FirstOrDefault(m =>
            (!string.IsNullOrWhiteSpace(m.Email) && m.Email.Trim().ToLowerInvariant() == normalizedEmail) ||
            (!string.IsNullOrWhiteSpace(m.MemberEmail) && m.MemberEmail.Trim().ToLowerInvariant() == normalizedEmail));
    }

    /// <summary>
    /// Updates a member in the Sqlite database.
    /// </summary>
    /// <param name="member">The member to update.</param>
    public async Task UpdateMemberAsync(SqliteCurrentSeasonMember member)
    {
        // The member is passed straight to the CRUD service. Whether an unknown id fails or
        // inserts depends on that service.
        await _crudSqliteCurrentSeasonMemberService.UpdateAsync(member).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the maximum member ID from the Sqlite database.
    /// </summary>
    /// <returns>The maximum member ID, or 0 if no members exist.</returns>
    public async Task<int> GetMaxMemberIdAsync()
    {
        var members = await _crudSqliteCurrentSeasonMemberService.GetAllAsync().ConfigureAwait(false);
        // The Any check is needed because Max throws on an empty sequence. An empty store yields
        // 0, so a caller adding one gets 1 as the first id.
        return members.Any() ? members.Max(m => m.MemberId) : 0;
    }

    /// <summary>
    /// Adds a new member to the Sqlite database.
    /// </summary>
    /// <param name="member">The member to add.</param>
    public async Task AddAsync(SqliteCurrentSeasonMember member)
    {
        // The member is passed to the CRUD service as given. The id is not filled in here, so a
        // caller that needs a new id can take it from GetMaxMemberIdAsync.
        await _crudSqliteCurrentSeasonMemberService.AddAsync(member).ConfigureAwait(false);
    }
}

/// <summary>
/// Represents the SQLite database configuration.
/// </summary>
public static class SqliteDbConfig
{
    /// <summary>
    /// Gets the SQLite database file path.
    /// </summary>
    public static string SqliteDbPath =>
        System.IO.Path.Combine(@"C:\Users\Jane Doe\AppData\Local\User Name\com.companyname.chakkaapp\Data", "ChakkaAppSqlite.db");
}
