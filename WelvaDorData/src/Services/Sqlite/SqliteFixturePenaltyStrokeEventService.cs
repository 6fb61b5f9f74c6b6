/*
 * Stores fixture penalty stroke events in SQLite and pushes new ones to SQL Server when it is
 * reachable. Every method opens its own context from the factory. AddAsync rejects near-duplicates
 * and saves the row with SyncRequired set. It then tries an immediate upsert and clears the flag
 * only if the upsert reports success, so adds that fail or happen offline stay in
 * GetFixturePenaltyStrokeEventsSyncRequiredAsync's result. MarkAsDeletedAsync keeps the row, sets
 * Action to "Delete" and flags it for sync. The fixture read and the duplicate check skip rows in
 * that state, while DeleteAsync removes rows outright.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteFixturePenaltyStrokeEventService : ISqliteFixturePenaltyStrokeEventService
    {
 
        private readonly ISqlServerFixturePenaltyStrokeEventService _sqlServerFixturePenaltyStrokeEventService;
        private readonly MapperService _mapperService;
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqlServerStatus _sqlServerStatus;
        private readonly SqliteCrudService<SqliteFixturePenaltyStrokeEvent> _crudService;
 
        public SqliteFixturePenaltyStrokeEventService(
            ISqlServerFixturePenaltyStrokeEventService sqlServerFixturePenaltyStrokeEventService,
            MapperService mapperService,
            IDbContextFactory<SqliteDbContext> ctxFactory,
            ISqlServerStatus sqlServerStatus,
            SqliteCrudService<SqliteFixturePenaltyStrokeEvent> crudService)
        {
             
            _sqlServerStatus = sqlServerStatus;
            _sqlServerFixturePenaltyStrokeEventService = sqlServerFixturePenaltyStrokeEventService;
            _mapperService = mapperService;
            _ctxFactory = ctxFactory;
            _crudService = crudService;
        }

        public async Task<List<SqliteFixturePenaltyStrokeEvent>> GetByFederationFixtureIdAsync(int federationFixtureId)
        {
            await using var context = await _ctxFactory.CreateDbContextAsync();  
            // Soft-deleted rows are left out. The rest are sorted in memory, earliest stroke
            // first.
            var list = await context.SqliteFixturePenaltyStrokeEvents
                .Where(e => e.FederationFixtureId == federationFixtureId && e.Action != "Delete")
                .ToListAsync();
            return list.OrderBy(e => e.PenaltyStrokeTime).ToList();
        }




        public async Task<IEnumerable<SqliteFixturePenaltyStrokeEvent>> GetFixturePenaltyStrokeEventsSyncRequiredAsync()
        {
            await using var ctx = await _ctxFactory.CreateDbContextAsync();
            // No tracking is used, so the returned rows are detached from the context that is
            // disposed here.
            return await ctx.SqliteFixturePenaltyStrokeEvents.AsNoTracking()
              .Where(e => e.SyncRequired == true)
              .ToListAsync().ConfigureAwait(false);
        }

        
        public async Task AddAsync(SqliteFixturePenaltyStrokeEvent penaltyStrokeEvent)
        {
            // A duplicate is a live row with the same fixture, side and member whose stroke time
            // is within 5 seconds, in either direction.
            await using var ctx = await _ctxFactory.CreateDbContextAsync();

            // throw for duplicates
            var dupe = (await ctx.SqliteFixturePenaltyStrokeEvents
                .Where(e =>
                     e.FederationFixtureId == penaltyStrokeEvent.FederationFixtureId &&
                     e.IsHomeTeam == penaltyStrokeEvent.IsHomeTeam &&
                     e.MemberId == penaltyStrokeEvent.MemberId &&
                     e.Action != "Delete")
                .ToListAsync().ConfigureAwait(false))
                .FirstOrDefault(e =>
                    Math.Abs((e.PenaltyStrokeTime - penaltyStrokeEvent.PenaltyStrokeTime).TotalSeconds) < 5);
            // Example: an existing stroke at 10:00:02 and a new one at 10:00:05 differ by 3 s, so
            // this throws; a new one at 10:00:08 differs by 6 s and is accepted.
            if (dupe != null)
                throw new InvalidOperationException("Duplicate penalty stroke detected. A penalty stroke with the same details already exists.");
           

            //  Save local Sqlite
            penaltyStrokeEvent.SyncRequired = true;
            // The local save comes before the remote attempt, so the row exists locally whatever
            // happens with SQL Server.
            ctx.SqliteFixturePenaltyStrokeEvents.Add(penaltyStrokeEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);

            // optimistic try to insert to SqlServer 
            if (_sqlServerStatus.IsReachable)
            {
                // Mapping is done from the instance that was just saved.
                var sqlModel = _mapperService.MapSqliteToSqlServerFixturePenaltyStrokeEvent(penaltyStrokeEvent);

                bool upsertOk = await _sqlServerFixturePenaltyStrokeEventService
                    .UpsertSqlServerFixturePenaltyStrokeEventsAsync(new[] { sqlModel })
                    .ConfigureAwait(false);

                // If the upsert returns false, the flag stays true and the row is left for the
                // later sync pass.
                if (upsertOk)
                {
                    penaltyStrokeEvent.SyncRequired = false;
                    // We just mark syncRequired = false in SQLite
                    ctx.SqliteFixturePenaltyStrokeEvents.Update(penaltyStrokeEvent);
                    // Saves through the same context again; the entity is still tracked from the
                    // Add.
                    await ctx.SaveChangesAsync().ConfigureAwait(false);
                }
           
            }
        }

 

        public async Task UpdateAsync(SqliteFixturePenaltyStrokeEvent penaltyStrokeEvent)
        {
            await using var ctx = await _ctxFactory.CreateDbContextAsync();
            
            // Saves the instance as given; SyncRequired keeps whatever value the caller set.
            ctx.SqliteFixturePenaltyStrokeEvents.Update(penaltyStrokeEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }

        public async Task DeleteAsync(int id)
        {
            await using var ctx = await _ctxFactory.CreateDbContextAsync();
            // An unknown id does nothing and raises no error.
            var entity = await ctx.SqliteFixturePenaltyStrokeEvents.FirstOrDefaultAsync(m => m.FixturePenaltyStrokeEventId == id).ConfigureAwait(false);
            if (entity is not null)
            {
                ctx.SqliteFixturePenaltyStrokeEvents.Remove(entity);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        
      

        public async Task<IEnumerable<SqliteFixturePenaltyStrokeEvent>> LoadSqliteFixturePenaltyStrokeEventsFromSqlServerAsync(int calendarSeasonId)
        {
            var sqlModels = await _sqlServerFixturePenaltyStrokeEventService
                .GetSqlServerFixturePenaltyStrokeEventsFromApiAsync(calendarSeasonId).ConfigureAwait(false);

            // The mapper converts each SQL Server row, and the CRUD service's result is returned
            // unchanged.
            var entities = await _crudService.SyncSqliteFromSqlServerAsync<Models.SqlServer.SqlServerFixturePenaltyStrokeEvent, SqliteFixturePenaltyStrokeEvent>(
                sqlModels,
                s => _mapperService.MapSqlToSqliteFixturePenaltyStrokeEvent(s)
            ).ConfigureAwait(false); 

            return entities;
        }
        

        public async Task MarkAsDeletedAsync(int id)
        {
            await using var ctx = _ctxFactory.CreateDbContext();
            var entity = await ctx.SqliteFixturePenaltyStrokeEvents
                .FirstOrDefaultAsync(m => m.FixturePenaltyStrokeEventId == id).ConfigureAwait(false);

            if (entity is not null)
            {
                // This soft delete hides the row from GetByFederationFixtureIdAsync and from the
                // duplicate check, while the flag queues it for sync.
                entity.Action = "Delete";
                entity.SyncRequired = true;
                ctx.SqliteFixturePenaltyStrokeEvents.Update(entity);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        



    }
}
