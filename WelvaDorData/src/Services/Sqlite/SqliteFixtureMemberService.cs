/*
 * Keeps fixture member rows in the local SQLite database and tracks which rows still have to reach
 * SQL Server through the SyncRequired and IsDeleted flags. Display reads use the injected context,
 * while most writes and sync queries open a short-lived context from the factory on each call.
 * Adds set SyncRequired and skip members already present for the fixture, and the fixture-side
 * delete paths mark rows deleted instead of removing them so the pending-delete queries can find
 * them later. A sync pass reads the pending rows through the SyncRequired queries and then clears
 * the flag with ResetSyncRequired. Seeding saves locally first and then tries an immediate bulk
 * push when the device has internet access.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite
{
    /// <summary>
    /// Manages local fixture member records in the SQLite database.
    /// </summary>
    public class SqliteFixtureMemberService : ISqliteFixtureMemberService
    {
        /// <summary>
        /// Shared context used only by GetByFixtureAsync and GetPreviousFixtureMembersAsync; its
        /// lifetime is set by whoever injects it, unlike the per-call contexts from _ctxFactory.
        /// </summary>
        private readonly SqliteDbContext _dbContext;
        private readonly SqliteCrudService<SqliteFixtureMember> _crudService;
        private readonly ISqlServerFixtureMemberService _sqlServerFixtureMemberService;
        private readonly MapperService _mapperService;
        /// <summary>
        /// Creates a fresh context per method, disposed by await using when the method ends, so
        /// entities from one call are not tracked by the next.
        /// </summary>
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;
        private readonly ISyncSqliteToSql_FixtureMemberService _syncFixtureMemberService;

        public SqliteFixtureMemberService(
            SqliteDbContext dbContext,
            SqliteCrudService<SqliteFixtureMember> crudService,
            ISqlServerFixtureMemberService sqlServerFixtureMemberService,
            MapperService mapperService,
            IDbContextFactory<SqliteDbContext> ctxFactory,
            ISqliteDropAndRecreateTableService dropAndRecreateTableService,
            ISyncSqliteToSql_FixtureMemberService syncFixtureMemberService)
        {
            _dbContext = dbContext;
            _crudService = crudService;
            _sqlServerFixtureMemberService = sqlServerFixtureMemberService;
            _mapperService = mapperService;
            _ctxFactory = ctxFactory;
            _dropAndRecreateTableService = dropAndRecreateTableService;
            _syncFixtureMemberService = syncFixtureMemberService;
        }

        /// <summary>
        /// Returns the non-deleted members of one side of a fixture, sorted by Surname then Name; a
        /// null IsDeleted counts as not deleted. AsNoTracking means edits to the results are not
        /// saved by the shared context and must go through UpdateAsync or UpdateRangeAsync.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureMember>> GetByFixtureAsync(
            int fixtureId, bool isHomeTeam)
            => await _dbContext.SqliteFixtureMembers
                .AsNoTracking()
                .Where(m => m.FederationFixtureId == fixtureId
                    && m.IsHomeTeam == isHomeTeam
                    && (m.IsDeleted == null || m.IsDeleted == false))
                .OrderBy(m => m.Surname)
                .ThenBy(m => m.Name)
                .ToListAsync()
                .ConfigureAwait(false);

        /// <summary>
        /// The row stays in the table with IsDeleted and SyncRequired set, so
        /// GetDeletedSyncRequiredAsync and GetFixtureMembersSyncRequiredDeleteAsync return it
        /// later; an unknown id is a silent no-op.
        /// </summary>
        public async Task SoftDeleteAsync(int fixtureMemberId)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var member = await ctx.SqliteFixtureMembers
                .FirstOrDefaultAsync(m => m.FixtureMemberId == fixtureMemberId)
                .ConfigureAwait(false);
            if (member is not null)
            {
                member.IsDeleted = true;
                member.SyncRequired = true;
                ctx.SqliteFixtureMembers.Update(member);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same filter as GetFixtureMembersSyncRequiredDeleteAsync, but without ordering.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureMember>> GetDeletedSyncRequiredAsync()
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            return await ctx.SqliteFixtureMembers
                .Where(m => m.IsDeleted == true && m.SyncRequired == true)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        public async Task AddAsync(SqliteFixtureMember member)
        {
            // The flag is set on the caller's object before the duplicate check, so it is changed
            // even when nothing is inserted.
            member.SyncRequired = true;
            await using var ctx = _ctxFactory.CreateDbContext();
            // A duplicate is a non-deleted row with the same fixture and AffiliateMemberV1Id; a
            // soft-deleted row does not block the add, so a member removed and re-added gets a new
            // row.
            var alreadyExists = await ctx.SqliteFixtureMembers
                .AnyAsync(m => m.FederationFixtureId == member.FederationFixtureId
                    && m.AffiliateMemberV1Id == member.AffiliateMemberV1Id
                    && (m.IsDeleted == null || m.IsDeleted == false))
                .ConfigureAwait(false);
            if (!alreadyExists)
            {
                ctx.SqliteFixtureMembers.Add(member);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task AddRangeAsync(IEnumerable<SqliteFixtureMember> members)
        {
            var list = members.ToList();
            foreach (var m in list)
                m.SyncRequired = true;

            await using var ctx = _ctxFactory.CreateDbContext();
            // The flags are already set on every input item before this early return, and an empty
            // list writes nothing.
            if (list.Count == 0)
                return;

            // Guard against duplicates — filter out any member that already exists
            // in the database for this fixture by AffiliateMemberId
            var fixtureId = list[0].FederationFixtureId;
            // Only the first item's fixture is checked, so the guard holds when all items share
            // one fixture. Example: existing ids {10, 11}, incoming ids 10 and 12, so only 12 is
            // inserted.
            var existingIds = await ctx.SqliteFixtureMembers
                .Where(m => m.FederationFixtureId == fixtureId
                    && (m.IsDeleted == null || m.IsDeleted == false))
                .Select(m => m.AffiliateMemberV1Id)
                .ToHashSetAsync()
                .ConfigureAwait(false);

            var newMembers = list
                .Where(m => !existingIds.Contains(m.AffiliateMemberV1Id))
                .ToList();

            if (newMembers.Count > 0)
            {
                ctx.SqliteFixtureMembers.AddRange(newMembers);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Hard delete: the row is removed entirely, so no pending-delete record remains for the
        /// sync queries to pick up.
        /// </summary>
        public async Task DeleteAsync(int id)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var member = await ctx.SqliteFixtureMembers
                .FirstOrDefaultAsync(m => m.FixtureMemberId == id)
                .ConfigureAwait(false);
            if (member is not null)
            {
                ctx.SqliteFixtureMembers.Remove(member);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            // Rows already soft-deleted are left out, so they are not flagged for sync a second
            // time.
            var members = await ctx.SqliteFixtureMembers
                .Where(m => m.FederationFixtureId == fixtureId && m.IsHomeTeam == isHomeTeam && (m.IsDeleted == null || m.IsDeleted == false))
                .ToListAsync()
                .ConfigureAwait(false);

            if (members.Count > 0)
            {
                // Mark as deleted, keep FixtureMemberId for sync tracking
                foreach (var m in members)
                {
                    m.IsDeleted = true;
                    m.SyncRequired = true;
                }
                ctx.SqliteFixtureMembers.UpdateRange(members);
                await ctx.SaveChangesAsync()
                         .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds fixture members for one side from the active league members only, copying ids and
        /// display fields, with IsGoalKeeper false and IsActive true. No existing-row check is made
        /// here, unlike AddAsync and AddRangeAsync.
        /// </summary>
        public async Task SeedFromLeagueMembersAsync(
                  int fixtureId,
                  bool isHomeTeam,
                  IEnumerable<SqliteAffiliateLeagueMember> leagueMembers)
        {
            var seeded = leagueMembers
                .Where(m => m.IsActive)
                .Select(m => new SqliteFixtureMember
                {
                    FederationFixtureId = fixtureId,
                    IsHomeTeam = isHomeTeam,

                    // ✅ SYNC-CRITICAL MAPPINGS
                    AffiliateLeagueV1Id = m.AffiliateLeagueV1Id,
                    AffiliateMemberV1Id = m.AffiliateMemberV1Id,
                    MemberId = m.MemberId,
                    CalendarSeasonId = m.CalendarSeasonId,

                    // Display fields
                    Name = m.Name,
                    Surname = m.Surname,
                    MemberFullname = m.MemberFullname,
                    MemberCode = m.MemberCode,
                    PlayerNumber = m.PlayerNumber,

                    // Fixture-specific flags
                    IsCaptain = m.IsCaptain,
                    IsViceCaptain = m.IsViceCaptain,
                    IsGoalKeeper = false,
                    IsActive = true,

                    SyncRequired = true
                })
                .ToList();

            // With no active league members, nothing is saved and no sync is attempted.
            if (seeded.Count == 0)
                return;

            await using var ctx = _ctxFactory.CreateDbContext();
            // 1️⃣ Save locally first (required)
            await ctx.SqliteFixtureMembers
                .AddRangeAsync(seeded)
                .ConfigureAwait(false);

            // Saving before the push lets the database assign FixtureMemberId to the seeded
            // entities, so the objects passed to the bulk sync carry their keys.
            await ctx.SaveChangesAsync().ConfigureAwait(false);

            // 2️⃣ IMMEDIATE SYNC → SQL SERVER
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                // Any exception from the push is caught, so the local save stands and the rows
                // stay flagged unless the sync call changed them.
                try
                {
                    await _syncFixtureMemberService
                        .SyncUpFixtureMembersBulkAsync(seeded)
                        .ConfigureAwait(false);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Returns the fixture members from the most recent previous fixture
        /// for the same league, relative to currentFixtureId.
        /// Returns an empty collection if no previous fixture exists.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureMember>> GetPreviousFixtureMembersAsync(
            int currentFixtureId, int leagueId)
        {
            // Resolve the current fixture's date
            var currentFixture = await _dbContext.SqliteFederationFixtures
                .FirstOrDefaultAsync(f => f.FederationFixtureId == currentFixtureId)
                .ConfigureAwait(false);

            // An unknown current fixture yields an empty collection rather than an exception.
            if (currentFixture is null)
                return Array.Empty<SqliteFixtureMember>();

            // Find the most recent previous fixture for this league
            var previousFixture = await _dbContext.SqliteFederationFixtures
                .Where(f =>
                    f.FederationFixtureId != currentFixtureId &&
                    (f.AffiliateLeagueId_Home == leagueId ||
                     f.AffiliateLeagueId_Away == leagueId) &&
                    f.FixtureDateTime < currentFixture.FixtureDateTime)
                .OrderByDescending(f => f.FixtureDateTime)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);


            if (previousFixture is null)
                return Array.Empty<SqliteFixtureMember>();

            // Determine which side this league was on in the previous fixture
            var prevIsHomeTeam = previousFixture.AffiliateLeagueId_Home == leagueId;

            // This query uses the shared context without AsNoTracking, so the returned entities
            // stay tracked by it.
            return await _dbContext.SqliteFixtureMembers
                .Where(m => m.FederationFixtureId == previousFixture.FederationFixtureId
                    && m.IsHomeTeam == prevIsHomeTeam
                    && (m.IsDeleted == null || m.IsDeleted == false))
                .ToListAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Refreshes SQLite fixture members from SQL Server.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureMember>> LoadSqliteFixtureMembersFromSqlServerAsync(int calendarSeasonId)
        {
            // Fetches the season's fixture members through the SQL Server service, then the CRUD
            // service reconciles SQLite against that list, converting each item with the mapper.
            var sqlMembers = await _sqlServerFixtureMemberService.GetSqlServerFixtureMembersFromApiAsync(calendarSeasonId);

            return await _crudService.SyncSqliteFromSqlServerAsync(
                sqlMembers,
                s => _mapperService.MapSqlToSqliteFixtureMember(s)).ConfigureAwait(false);
        }

        /// <summary>
        /// Pending inserts and updates: non-deleted rows still flagged, grouped by fixture and then
        /// sorted by name.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureMember>> GetFixtureMembersSyncRequiredAsync()
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            return await ctx.SqliteFixtureMembers
                .Where(m => (m.IsDeleted == null || m.IsDeleted == false) && m.SyncRequired == true)
                .OrderBy(m => m.FederationFixtureId)
                .ThenBy(m => m.Surname)
                .ThenBy(m => m.Name)
                .ToListAsync()
                .ConfigureAwait(false);
        }


        /// <summary>
        /// Pending deletions: the soft-deleted rows written by SoftDeleteAsync and
        /// DeleteByFixtureAsync that are still flagged.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureMember>> GetFixtureMembersSyncRequiredDeleteAsync()
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            return await ctx.SqliteFixtureMembers
                .Where(m => m.IsDeleted == true && m.SyncRequired == true)
                .OrderBy(m => m.FederationFixtureId)
                .ThenBy(m => m.Surname)
                .ThenBy(m => m.Name)
                .ToListAsync()
                .ConfigureAwait(false);
        }




        /// <summary>
        /// Every row whose FixtureMemberId is in stillRequiredIds gets SyncRequired cleared; ids
        /// not found are ignored, and an empty set saves no changes.
        /// </summary>
        public async Task ResetSyncRequired(HashSet<int> stillRequiredIds)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var affected = await ctx.SqliteFixtureMembers
                .Where(m => stillRequiredIds.Contains(m.FixtureMemberId))
                .ToListAsync();

            foreach (var f in affected)
            {
                f.SyncRequired = false;
            }

            await ctx.SaveChangesAsync();
        }


        /// <summary>
        /// UpdateRange attaches every item as modified, so all columns are written; this suits
        /// entities read by other contexts or with AsNoTracking. An empty input returns before a
        /// context is created.
        /// </summary>
        public async Task UpdateRangeAsync(IEnumerable<SqliteFixtureMember> members)
        {
            var list = members.ToList();
            if (list.Count == 0) return;

            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixtureMembers.UpdateRange(list);
            await ctx.SaveChangesAsync()
                .ConfigureAwait(false);

        }

        /// <summary>
        /// SyncRequired is not touched here; it is saved as the caller left it, so a change meant
        /// to reach SQL Server must set the flag first.
        /// </summary>
        public async Task UpdateAsync(SqliteFixtureMember member)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixtureMembers.Update(member);
            await ctx.SaveChangesAsync();
        }
    }
}
