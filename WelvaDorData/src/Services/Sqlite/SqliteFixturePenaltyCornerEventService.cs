/*
 * Keeps a local SQLite store of fixture penalty corner events and tracks which rows still need
 * pushing to SQL Server through a SyncRequired flag. Every add or update sets the flag before
 * saving. Only the single-item add then tries an immediate push, and only when SQL Server is
 * reported reachable; it clears the flag after a successful upsert. Rows still flagged are later
 * listed by GetFixturePenaltyCornerEventsSyncRequiredAsync. Each method opens and disposes its own
 * context from the factory, so entities passed in or returned are never tracked between calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Context;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite
{
    /// <summary>
    /// Represents the SqliteFixturePenaltyCornerEventService service.
    /// </summary>
    /// <seealso cref="WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyCornerEventService" />
    public class SqliteFixturePenaltyCornerEventService : Interface.ISqliteFixturePenaltyCornerEventService
    {
        /// <summary>
        /// Used here only by the explicit interface method that loads a season from SQL Server into
        /// SQLite.
        /// </summary>
        private readonly SqliteCrudService<Models.Sqlite.SqliteFixturePenaltyCornerEvent> _crudService;
        /// <summary>
        /// Remote counterpart, called to upsert a newly added event and to fetch a whole season's
        /// events.
        /// </summary>
        private readonly SqlServer.Interface.ISqlServerFixturePenaltyCornerEventService _sqlServerFixturePenaltyCornerEventService;
        private readonly MapperService _mapperService;
        /// <summary>
        /// Each call creates a short-lived context disposed by await using, so no change tracking
        /// survives from one method to the next.
        /// </summary>
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ForSyncingDatabase.Interfaces.ISqliteDropAndRecreateTableService _dropAndRecreateTableService;
        /// <summary>
        /// Checked only in AddAsync, so the other writes never attempt a remote push themselves.
        /// </summary>
        private readonly SqlServer.ISqlServerStatus _sqlServerStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqliteFixturePenaltyCornerEventService"/> class.
        /// </summary>
        /// <param name="crudService">The CRUD service.</param>
        /// <param name="sqlServerFixturePenaltyCornerEventService">The SQL Server fixture penaltyCornerEvent service.</param>
        /// <param name="mapperService">The mapper service.</param>
        /// <param name="ctxFactory">The database context factory.</param>
        /// <param name="dropAndRecreateTableService">The drop and recreate table service.</param>
        /// <param name="sqlServerStatus">SQL Server connectivity status singleton.</param>
        public SqliteFixturePenaltyCornerEventService(SqliteCrudService<Models.Sqlite.SqliteFixturePenaltyCornerEvent> crudService,
                                                 SqlServer.Interface.ISqlServerFixturePenaltyCornerEventService sqlServerFixturePenaltyCornerEventService,
                                                 MapperService mapperService, IDbContextFactory<SqliteDbContext> ctxFactory,
                                                 ForSyncingDatabase.Interfaces.ISqliteDropAndRecreateTableService dropAndRecreateTableService,
                                                 SqlServer.ISqlServerStatus sqlServerStatus)
        {
            _sqlServerStatus = sqlServerStatus;
            _crudService = crudService;
            _sqlServerFixturePenaltyCornerEventService = sqlServerFixturePenaltyCornerEventService;
            _mapperService = mapperService;
            _ctxFactory = ctxFactory;
            _dropAndRecreateTableService = dropAndRecreateTableService;
        }

        /// <summary>
        /// Gets fixture penalty corner events by fixture and team (EventTeam).
        /// </summary>
        public async Task<IEnumerable<Models.Sqlite.SqliteFixturePenaltyCornerEvent>> GetByFixtureAsync(
            int fixtureId,
            bool isHomeTeam)
        {
            // AsNoTracking is used because the results are only read and the context is disposed
            // on return.
            await using var ctx = _ctxFactory.CreateDbContext();
            var results = await ctx.SqliteFixturePenaltyCornerEvents
                .AsNoTracking()
                .Where(m => m.FederationFixtureId == fixtureId && m.IsHomeTeam == isHomeTeam)
                .ToListAsync()
                .ConfigureAwait(false);

            // Sorting happens in memory after the database filter, latest PenaltyCornerTime first;
            // times of 12, 45 and 30 come back as 45, 30, 12.
            return results.OrderByDescending(m => m.PenaltyCornerTime);
        }

        /// <summary>
        /// Adds an fixturePenaltyCornerEvent asynchronously.
        /// </summary>
        /// <param name="penaltyCornerEvent">The fixturePenaltyCornerEvent.</param>
        public async Task AddAsync(Models.Sqlite.SqliteFixturePenaltyCornerEvent penaltyCornerEvent)
        {
            // Set before the first save so the row is stored as pending; if SQL Server is
            // unreachable or the upsert fails, it stays flagged for a later sync.
            penaltyCornerEvent.SyncRequired = true;
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixturePenaltyCornerEvents.Add(penaltyCornerEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
            // When unreachable, the method ends after the local insert and the row stays marked
            // SyncRequired.
            if (_sqlServerStatus.IsReachable)
            {
                var sqlServerModel = _mapperService.MapSqliteToSqlServerFixturePenaltyCornerEvent(penaltyCornerEvent);
                // The single event is wrapped in a one-element array; the flag is cleared only
                // when the upsert returns true.
                if (await _sqlServerFixturePenaltyCornerEventService.UpsertSqlServerFixturePenaltyCornerEventsAsync(new[] { sqlServerModel }).ConfigureAwait(false))
                {
                    penaltyCornerEvent.SyncRequired = false;
                    // The entity is already tracked by this context from the Add, so this second
                    // save writes only the cleared flag to the same row.
                    ctx.SqliteFixturePenaltyCornerEvents.Update(penaltyCornerEvent);
                    await ctx.SaveChangesAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Adds a collection of fixture penaltyCornerEvent.
        /// </summary>
        /// <param name="penaltyCornerEvents">with assigned values</param>
        public async Task AddRangeAsync(IEnumerable<Models.Sqlite.SqliteFixturePenaltyCornerEvent> penaltyCornerEvents)
        {
            // Materialising the sequence once ensures the instances whose flag is set are the same
            // ones added below.
            var list = penaltyCornerEvents.ToList();
            // Unlike AddAsync, no remote push is attempted here, so every added row remains
            // pending until a separate sync.
            foreach (var t in list) t.SyncRequired = true;
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixturePenaltyCornerEvents.AddRange(list);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes a fixturePenaltyCornerEvent by identifier asynchronously.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public async Task DeleteAsync(int id)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            // An unknown id finds nothing and the method returns without error. Only the local row
            // is removed; nothing is sent to SQL Server here.
            var penaltyCornerEvent = await ctx.SqliteFixturePenaltyCornerEvents.FirstOrDefaultAsync(m => m.FixturePenaltyCornerEventId == id).ConfigureAwait(false);
            if (penaltyCornerEvent == null) return;
            ctx.SqliteFixturePenaltyCornerEvents.Remove(penaltyCornerEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes penalty corner events by fixture ID and team indicator.
        /// </summary>
        public async Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            // No AsNoTracking here, because RemoveRange needs entities tracked by this same
            // context.
            var events = await ctx.SqliteFixturePenaltyCornerEvents
                .Where(m => m.FederationFixtureId == fixtureId && m.IsHomeTeam == isHomeTeam)
                .ToListAsync()
                .ConfigureAwait(false);
            // No matching rows means nothing to delete, so the save is skipped.
            if (events.Count == 0) return;
            ctx.SqliteFixturePenaltyCornerEvents.RemoveRange(events);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all locally-queued penalty corner events that still require SQL Server sync.
        /// </summary>
        public async Task<IEnumerable<Models.Sqlite.SqliteFixturePenaltyCornerEvent>> GetFixturePenaltyCornerEventsSyncRequiredAsync()
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            // Rows are grouped by fixture in ascending id order, with the latest penalty corner
            // first within each fixture.
            return await ctx.SqliteFixturePenaltyCornerEvents
                .Where(m => m.SyncRequired == true)
                .OrderBy(m => m.FederationFixtureId)
                .ThenByDescending(m => m.PenaltyCornerTime)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Updates an fixturePenaltyCornerEvent asynchronously.
        /// </summary>
        /// <param name="penaltyCornerEvent">The fixturePenaltyCornerEvent.</param>
        public async Task UpdateAsync(Models.Sqlite.SqliteFixturePenaltyCornerEvent penaltyCornerEvent)
        {
            // Update marks every property of the entity as modified, and the raised flag leaves
            // the row pending for sync.
            penaltyCornerEvent.SyncRequired = true;
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixturePenaltyCornerEvents.Update(penaltyCornerEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Updates a collection of fixture penaltyCornerEvent.
        /// </summary>
        /// <param name="penaltyCornerEvents">with assigned values</param>
        public async Task UpdateRangeAsync(IEnumerable<Models.Sqlite.SqliteFixturePenaltyCornerEvent> penaltyCornerEvents)
        {
            var penaltyCornerEventList = penaltyCornerEvents.ToList();
            // An empty input returns before any context is created or any save is attempted.
            if (penaltyCornerEventList.Count == 0) return;
            foreach (var t in penaltyCornerEventList) t.SyncRequired = true;
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixturePenaltyCornerEvents.UpdateRange(penaltyCornerEventList);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Loads Sqlite fixture penaltyCornerEvent from the SQL Server asynchronously.
        /// </summary>
        /// <param name="calendarSeasonId">The calendar season identifier.</param>
        async Task<IEnumerable<Models.Sqlite.SqliteFixturePenaltyCornerEvent>> Interface.ISqliteFixturePenaltyCornerEventService.LoadSqliteFixturePenaltyCornerEventsFromSqlServerAsync(int calendarSeasonId)
        {
            // Fetches the season's events from the SQL Server service; calendarSeasonId is passed
            // through unchanged.
            var sqlFixturePenaltyCornerEvents = await _sqlServerFixturePenaltyCornerEventService.GetSqlServerFixturePenaltyCornerEventsFromApiAsync(calendarSeasonId);
            // The CRUD service receives the fetched records together with a mapper from each SQL
            // Server record to its SQLite form, and its result is returned to the caller.
            return await _crudService.SyncSqliteFromSqlServerAsync(sqlFixturePenaltyCornerEvents, s => _mapperService.MapSqlToSqliteFixturePenaltyCornerEvent(s)).ConfigureAwait(false);
        }
    }
}
