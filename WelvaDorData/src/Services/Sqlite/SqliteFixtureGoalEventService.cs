/*
 * Keeps goal events for fixtures in the local SQLite database and tags each local change with
 * SyncRequired and an Action string, so a later sync step can find pending rows. Every method
 * creates its own short-lived context from the factory, so tracked entities are never shared
 * between calls. Reads skip rows whose Action is "Delete". MarkAsDeletedAsync sets that value and
 * keeps the row, while DeleteAsync and DeleteByFixtureAsync remove rows outright.
 * GetFixtureGoalEventsSyncRequiredAsync lists the pending rows, and the explicit interface method
 * pulls a season's events through the SQL Server service and passes them, mapped, to the generic
 * CRUD service.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteFixtureGoalEventService : ISqliteFixtureGoalEventService
    {
        private readonly SqliteCrudService<SqliteFixtureGoalEvent> _crudService;
        private readonly ISqlServerFixtureGoalEventService _sqlServerFixtureGoalEventService;
        private readonly MapperService _mapperService;
        /// <summary>
        /// Each method opens and disposes its own context with this factory, so an entity loaded in
        /// one call is untracked by the time another call sees it.
        /// </summary>
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;

        public SqliteFixtureGoalEventService(
            SqliteCrudService<SqliteFixtureGoalEvent> crudService,
            ISqlServerFixtureGoalEventService sqlServerFixtureGoalEventService,
            MapperService mapperService,
            IDbContextFactory<SqliteDbContext> ctxFactory,
            ISqliteDropAndRecreateTableService dropAndRecreateTableService)
        {
            _crudService = crudService;
            _sqlServerFixtureGoalEventService = sqlServerFixtureGoalEventService;
            _mapperService = mapperService;
            _ctxFactory = ctxFactory;
            _dropAndRecreateTableService = dropAndRecreateTableService;
        }

        /// <summary>
        /// Returns the non-deleted events for one side of a fixture. The query runs unsorted, and
        /// ordering by GoalTime happens in memory when the result is enumerated.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureGoalEvent>> GetByFixtureAsync(int fixtureId, bool isHomeTeam)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var events = await ctx.SqliteFixtureGoalEvents
                .AsNoTracking()
                .Where(m => 
                    m.FederationFixtureId == fixtureId && 
                    m.IsHomeTeam == isHomeTeam && 
                    m.Action != "Delete")
                .ToListAsync()
                .ConfigureAwait(false);
            
            // GoalTime is nullable, and LINQ to Objects sorts null values before any time, so
            // untimed goals come first.
            return events.OrderBy(m => m.GoalTime);
        }

        /// <summary>
        /// Adds one goal after a near-duplicate check. The candidates must match the fixture,
        /// member, side and goal type and must not be soft-deleted.
        /// </summary>
        public async Task AddAsync(SqliteFixtureGoalEvent goalEvent)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            
            // Verificar si ya existe un gol idéntico (mismo partido, jugador, tiempo y tipo)
            // Ignorar los registros marcados como eliminados
            var existingGoals = await ctx.SqliteFixtureGoalEvents
                .Where(g => g.FederationFixtureId == goalEvent.FederationFixtureId 
                    && g.FixtureMemberId == goalEvent.FixtureMemberId
                    && g.IsHomeTeam == goalEvent.IsHomeTeam
                    && g.GoalType == goalEvent.GoalType
                    && g.Action != "Delete")
                .ToListAsync()
                .ConfigureAwait(false);
            
            // Si hay un gol con el mismo tiempo (o muy cercano), es probablemente el mismo
            var duplicateGoal = existingGoals.FirstOrDefault(g => 
                g.GoalTime.HasValue && goalEvent.GoalTime.HasValue &&
                Math.Abs((g.GoalTime.Value - goalEvent.GoalTime.Value).TotalSeconds) < 5);
            
            // Two times are a match when they are less than 5 seconds apart. A gap of 3 seconds
            // throws, and a gap of 6 seconds is accepted. If either time is null, no match is
            // found, so goals without a time never count as duplicates.
            if (duplicateGoal != null)
            {
                throw new InvalidOperationException("Duplicate goal detected. A goal with the same details already exists.");
            }
            
            // Whatever values the caller set are overwritten, so every new row is queued for sync
            // as an "Add".
            goalEvent.SyncRequired = true;
            goalEvent.Action = "Add";
            ctx.SqliteFixtureGoalEvents.Add(goalEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Bulk insert that filters only by key. There is no time-based duplicate check, and Action
        /// is left as the caller set it, unlike AddAsync.
        /// </summary>
        public async Task AddRangeAsync(IEnumerable<SqliteFixtureGoalEvent> goalEvents)
        {
            var events = goalEvents.ToList();
            if (events.Count == 0) return;
            
            // existingIds holds the keys of every row, soft-deleted ones included, in the fixtures
            // of this batch. A row with key 0 counts as new. For batch keys {0, 7, 9} with 7
            // already stored, only 0 and 9 are added.
            await using var ctx = _ctxFactory.CreateDbContext();
            
            // Obtener IDs únicos de los partidos de los GoalEvents a añadir
            var fixtureIds = events.Select(g => g.FederationFixtureId).Distinct().ToList();
            
            // Verificar qué GoalEvents ya existen en la base de datos
            var existingIds = await ctx.SqliteFixtureGoalEvents
                .Where(g => fixtureIds.Contains(g.FederationFixtureId))
                .Select(g => g.FixtureGoalEventId)
                .ToHashSetAsync()
                .ConfigureAwait(false);
            
            // Solo añadir GoalEvents que no existen
            var eventsToAdd = events
                .Where(g => g.FixtureGoalEventId == 0 || !existingIds.Contains(g.FixtureGoalEventId))
                .ToList();
            
            foreach (var goalEvent in eventsToAdd)
            {
                goalEvent.SyncRequired = true;
            }
            
            // Skips SaveChanges when every row in the batch already exists.
            if (eventsToAdd.Count > 0)
            {
                ctx.SqliteFixtureGoalEvents.AddRange(eventsToAdd);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Physical delete with no sync flag, so the removal is not queued for sync. An unknown id
        /// does nothing.
        /// </summary>
        public async Task DeleteAsync(int id)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var entity = await ctx.SqliteFixtureGoalEvents
                .FirstOrDefaultAsync(m => m.FixtureGoalEventId == id)
                .ConfigureAwait(false);
            if (entity is not null)
            {
                ctx.SqliteFixtureGoalEvents.Remove(entity);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Soft delete: the row stays, but reads filter it out, and SyncRequired queues the
        /// deletion for the sync step. An unknown id does nothing.
        /// </summary>
        public async Task MarkAsDeletedAsync(int id)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var entity = await ctx.SqliteFixtureGoalEvents
                .FirstOrDefaultAsync(m => m.FixtureGoalEventId == id)
                .ConfigureAwait(false);
            if (entity is not null)
            {
                entity.Action = "Delete";
                entity.SyncRequired = true;
                ctx.SqliteFixtureGoalEvents.Update(entity);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Physically removes all events for one side of a fixture, soft-deleted ones included,
        /// without queuing anything for sync.
        /// </summary>
        public async Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var events = await ctx.SqliteFixtureGoalEvents
                .Where(m => m.FederationFixtureId == fixtureId && m.IsHomeTeam == isHomeTeam)
                .ToListAsync()
                .ConfigureAwait(false);
            if (events.Count > 0)
            {
                ctx.SqliteFixtureGoalEvents.RemoveRange(events);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Finds the latest earlier fixture in which leagueId appears on either side, and returns
        /// that side's non-deleted goal events.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureGoalEvent>> GetPreviousFixtureGoalEventsAsync(int currentFixtureId, int leagueId)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            
            // 1. Obtener el partido actual
            var currentFixture = await ctx.SqliteFederationFixtures
                .FirstOrDefaultAsync(f => f.FederationFixtureId == currentFixtureId)
                .ConfigureAwait(false);
            
            // An unknown current fixture yields an empty result rather than an exception.
            if (currentFixture == null)
                return Array.Empty<SqliteFixtureGoalEvent>();
            
            // 2. Buscar el partido anterior del mismo equipo (Home o Away)
            var previousFixture = await ctx.SqliteFederationFixtures
                .Where(f => f.FederationFixtureId != currentFixtureId &&
                           (f.AffiliateLeagueId_Home == leagueId || f.AffiliateLeagueId_Away == leagueId) &&
                           f.FixtureDateTime < currentFixture.FixtureDateTime)
                .OrderByDescending(f => f.FixtureDateTime)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
            
            // With no earlier fixture the result is empty. Otherwise the side is chosen by
            // matching leagueId to the home id. For example, with home 3, away 8 and leagueId 8,
            // prevIsHomeTeam is false, and the away-side events are returned.
            if (previousFixture == null)
                return Array.Empty<SqliteFixtureGoalEvent>();
            
            // 3. Determinar si el equipo jugó como home o away en el partido anterior
            var prevIsHomeTeam = previousFixture.AffiliateLeagueId_Home == leagueId;
            
            // 4. Obtener los goalEvents del partido anterior
            var goalEvents = await ctx.SqliteFixtureGoalEvents
                .Where(m => m.FederationFixtureId == previousFixture.FederationFixtureId && 
                           m.IsHomeTeam == prevIsHomeTeam &&
                           m.Action != "Delete")
                .ToListAsync()
                .ConfigureAwait(false);
            
            return goalEvents;
        }
        
        /// <summary>
        /// Lists every row with SyncRequired set, including soft-deleted ones, because their
        /// "Delete" action also has to be synced.
        /// </summary>
        public async Task<IEnumerable<SqliteFixtureGoalEvent>> GetFixtureGoalEventsSyncRequiredAsync()
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var events = await ctx.SqliteFixtureGoalEvents
                .Where(m => m.SyncRequired == true)
                .OrderBy(m => m.FederationFixtureId)
                .ToListAsync()
                .ConfigureAwait(false);
            // The final order, by fixture and then by GoalTime newest first, is applied in memory.
            // It replaces the ordering done by the database query.
            return events.OrderBy(m => m.FederationFixtureId).ThenByDescending(m => m.GoalTime);
        }

        /// <summary>
        /// Attaches the entity and marks all its columns as modified. SyncRequired and Action are
        /// saved exactly as the caller left them.
        /// </summary>
        public async Task UpdateAsync(SqliteFixtureGoalEvent goalEvent)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixtureGoalEvents.Update(goalEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// An empty input returns before any context is created. Otherwise every row is saved as in
        /// UpdateAsync.
        /// </summary>
        public async Task UpdateRangeAsync(IEnumerable<SqliteFixtureGoalEvent> goalEvents)
        {
            var events = goalEvents.ToList();
            if (events.Count == 0) return;
            
            await using var ctx = _ctxFactory.CreateDbContext();
            ctx.SqliteFixtureGoalEvents.UpdateRange(events);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Explicit interface implementation, so it can be called only through
        /// ISqliteFixtureGoalEventService. It fetches the season's events through the SQL Server
        /// service, maps each one with the mapper inside SyncSqliteFromSqlServerAsync, and returns
        /// what that call produces.
        /// </summary>
        async Task<IEnumerable<SqliteFixtureGoalEvent>> ISqliteFixtureGoalEventService.LoadSqliteFixtureGoalEventsFromSqlServerAsync(int calendarSeasonId)
        {
            var serverFixtureGoalEvents = 
                await _sqlServerFixtureGoalEventService
                    .GetSqlServerFixtureGoalEventsFromApiAsync(calendarSeasonId);

            var result = await _crudService.SyncSqliteFromSqlServerAsync(
                serverFixtureGoalEvents,
                s => _mapperService.MapSqlToSqliteFixtureGoalEvent(s))
                .ConfigureAwait(false);

            return result;
        }
    }
}
