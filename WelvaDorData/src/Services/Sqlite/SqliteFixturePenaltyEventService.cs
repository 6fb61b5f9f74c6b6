/*
 * Stores fixture penalty events in a local SQLite database and marks changed rows for a later
 * upload to SQL Server. Adds and updates first set SyncRequired, then save through a short-lived
 * context from the factory, and GetFixturePenaltyEventsSyncRequiredAsync returns the rows still
 * flagged. The per-team read and the previous-fixture lookup use the injected shared context
 * instead. Season loads fetch rows through the SQL Server service and pass them to the CRUD
 * service, with the mapper converting each row. Deletes remove rows outright and set no flag.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteFixturePenaltyEventService : ISqliteFixturePenaltyEventService
    {
        private readonly SqliteCrudService<SqliteFixturePenaltyEvent> _crudService;
        private readonly SqliteDbContext _dbContext;
        private readonly ISqlServerFixturePenaltyEventService _sqlServerFixturePenaltyEventService;
        private readonly MapperService _mapperService;
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;
        public SqliteFixturePenaltyEventService(
            SqliteDbContext dbContext,
            SqliteCrudService<SqliteFixturePenaltyEvent> crudService,
            ISqlServerFixturePenaltyEventService sqlServerFixturePenaltyEventService,
            MapperService mapperService,
            IDbContextFactory<SqliteDbContext> ctxFactory,
            ISqliteDropAndRecreateTableService dropAndRecreateTableService)
        {
            _dbContext = dbContext;
            _crudService = crudService;
            _sqlServerFixturePenaltyEventService = sqlServerFixturePenaltyEventService;
            _mapperService = mapperService;
            _ctxFactory = ctxFactory;
            _dropAndRecreateTableService = dropAndRecreateTableService;
        }

        public async Task<IEnumerable<SqliteFixturePenaltyEvent>> GetByFixtureAsync(int fixtureId, bool isHomeTeam)
        {
            // Filters by fixture and side in the database, then sorts in memory after ToListAsync,
            // newest PenaltyTime first.
            return (await _dbContext.SqliteFixturePenaltyEvents
                .AsNoTracking()
                .Where(m => m.FederationFixtureId == fixtureId && m.IsHomeTeam == isHomeTeam)
                .ToListAsync().ConfigureAwait(false))
                .OrderByDescending(m => m.PenaltyTime);
        }

        public async Task AddAsync(SqliteFixturePenaltyEvent penaltyEvent)
        {
            // A set flag means the row waits in GetFixturePenaltyEventsSyncRequiredAsync's result
            // until something clears it.
            penaltyEvent.SyncRequired = true;
            // Each call gets its own context, disposed when the method returns, so no tracked
            // state is carried between calls.
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixturePenaltyEvents.Add(penaltyEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task AddRangeAsync(IEnumerable<SqliteFixturePenaltyEvent> penaltyEvents)
        {
            // Enumerating only once means the flags are set on the same instances that AddRange
            // later saves; a lazy sequence enumerated twice could yield fresh objects that lack
            // the flag.
            var list = penaltyEvents.ToList();
            foreach (var e in list)
                e.SyncRequired = true;

            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixturePenaltyEvents.AddRange(list);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task DeleteAsync(int id)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var entity = await ctx.SqliteFixturePenaltyEvents
                .FirstOrDefaultAsync(m => m.FixturePenaltyEventId == id).ConfigureAwait(false);
            // An unknown id does nothing and raises no error.
            if (entity is not null)
            {
                ctx.SqliteFixturePenaltyEvents.Remove(entity);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var entities = await ctx.SqliteFixturePenaltyEvents
                .Where(m => m.FederationFixtureId == fixtureId && m.IsHomeTeam == isHomeTeam)
                .ToListAsync().ConfigureAwait(false);
            // Skips the save when nothing matched.
            if (entities.Count != 0)
            {
                ctx.SqliteFixturePenaltyEvents.RemoveRange(entities);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        public async Task<IEnumerable<SqliteFixturePenaltyEvent>> GetPreviousFixturePenaltyEventsAsync(int currentFixtureId, int leagueId)
        {
            var currentFixture = await _dbContext.SqliteFederationFixtures
                .FirstOrDefaultAsync(f => f.FederationFixtureId == currentFixtureId).ConfigureAwait(false);

            // An unknown current fixture gives an empty result, and so does a league with no
            // earlier fixture.
            if (currentFixture is null)
                return [];

            // Takes the latest fixture strictly before the current one's date in which the league
            // plays on either side; fixtures at the same instant are excluded.
            var previousFixture = await _dbContext.SqliteFederationFixtures
                .Where(f => f.FederationFixtureId != currentFixtureId &&
                            (f.AffiliateLeagueId_Home == leagueId || f.AffiliateLeagueId_Away == leagueId) &&
                            f.FixtureDateTime < currentFixture.FixtureDateTime)
                .OrderByDescending(f => f.FixtureDateTime)
                .FirstOrDefaultAsync().ConfigureAwait(false);

            if (previousFixture is null)
                return [];

            // Example: if league 7 is AffiliateLeagueId_Away in the previous fixture, this is
            // false, so the away side's events are returned.
            var prevIsHomeTeam = previousFixture.AffiliateLeagueId_Home == leagueId;

            return await _dbContext.SqliteFixturePenaltyEvents
                .Where(m => m.FederationFixtureId == previousFixture.FederationFixtureId && m.IsHomeTeam == prevIsHomeTeam)
                .ToListAsync().ConfigureAwait(false);
        }




        public async Task<IEnumerable<SqliteFixturePenaltyEvent>> GetFixturePenaltyEventsSyncRequiredAsync()
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            // Groups by fixture, newest penalty first within each fixture.
            return await ctx.SqliteFixturePenaltyEvents
                .Where(m => m.SyncRequired == true)
                .OrderBy(m => m.FederationFixtureId)
                .ThenByDescending(m => m.PenaltyTime)
                .ToListAsync().ConfigureAwait(false);
        }

        public async Task UpdateAsync(SqliteFixturePenaltyEvent penaltyEvent)
        {
            penaltyEvent.SyncRequired = true; 

            await using var ctx = _ctxFactory.CreateDbContext();
            // Update attaches the caller's instance to this new context and saves it as modified.
            ctx.SqliteFixturePenaltyEvents.Update(penaltyEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task UpdateRangeAsync(IEnumerable<SqliteFixturePenaltyEvent> penaltyEvents)
        {
            var list = penaltyEvents.ToList(); // ← snapshot the collection
            // An empty input returns before a context is opened.
            if (list.Count == 0) return;

            foreach (var e in list)
                e.SyncRequired = true;

            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixturePenaltyEvents.UpdateRange(list);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// This explicit interface implementation can only be called through
        /// ISqliteFixturePenaltyEventService. It fetches the season's rows and then returns
        /// whatever SyncSqliteFromSqlServerAsync produces.
        /// </summary>
        async Task<IEnumerable<SqliteFixturePenaltyEvent>> ISqliteFixturePenaltyEventService.LoadSqliteFixturePenaltyEventsFromSqlServerAsync(int calendarSeasonId)
        {
            var sqlModels = await _sqlServerFixturePenaltyEventService
                .GetSqlServerFixturePenaltyEventsFromApiAsync(calendarSeasonId); 

            var entities = await _crudService.SyncSqliteFromSqlServerAsync<Models.SqlServer.SqlServerFixturePenaltyEventView, SqliteFixturePenaltyEvent>(
                sqlModels,
                s => _mapperService.MapSqlToSqliteFixturePenaltyEvent(s)
            ).ConfigureAwait(false);

            return entities;
        }
    }
}
