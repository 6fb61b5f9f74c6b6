/*
 * Keeps card events for fixtures in a local SQLite store and links them to a SQL Server backend.
 * Read methods filter out soft-deleted rows, those whose Action is "Delete". Every write sets
 * SyncRequired to true so a later sync pass can push the change. AddAsync also tries to push the
 * new card at once when SQL Server is reachable, and clears the flag only if that succeeds. Reads
 * go through the injected _dbContext, while most writes open a short-lived context from
 * _ctxFactory. LoadSqliteFixtureCardEventsFromSqlServerAsync pulls a season's cards from the API
 * and keeps local colours and names before handing the rows to the crud service.
 */
using Microsoft.EntityFrameworkCore;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.SqlServer;

namespace WelvaDor.Data.Services.Sqlite;
public class SqliteFixtureCardEventService : ISqliteFixtureCardEventService
{
    private readonly SqliteCrudService<SqliteFixtureCardEvent> _crudService;
    private readonly ISqlServerFixtureCardEventService _sqlServerFixtureCardEventService;
    private readonly MapperService _mapperService;
    /// <summary>
    /// Each write method creates its own context here and disposes it at the end of the call, so no
    /// tracked state carries over between writes.
    /// </summary>
    private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
    private readonly ISqliteDropAndRecreateTableService _dropAndRecreateTableService;
    /// <summary>
    /// Shared context for reads. GetPreviousFixtureCardEventsAsync queries it without AsNoTracking,
    /// so the entities it returns stay tracked by this instance.
    /// </summary>
    private readonly SqliteDbContext _dbContext;
    private readonly ISqlServerStatus _sqlServerStatus;

    public SqliteFixtureCardEventService(
        SqliteDbContext dbContext,
        SqliteCrudService<SqliteFixtureCardEvent> crudService,
        ISqlServerFixtureCardEventService sqlServerFixtureCardEventService,
        MapperService mapperService,
        IDbContextFactory<SqliteDbContext> ctxFactory,
        ISqliteDropAndRecreateTableService dropAndRecreateTableService,
        ISqlServerStatus sqlServerStatus)
    {
        _dbContext = dbContext;   
        _crudService = crudService;
        _sqlServerFixtureCardEventService = sqlServerFixtureCardEventService;
        _mapperService = mapperService;
        _ctxFactory = ctxFactory;
        _dropAndRecreateTableService = dropAndRecreateTableService;
        _sqlServerStatus = sqlServerStatus;
    } 
    
    /// <summary>
    /// Returns one team's side of a fixture, newest first. CardTime is text, so the order is
    /// lexical, and in descending order "9:30" sorts ahead of "10:15".
    /// </summary>
    public async Task<IEnumerable<SqliteFixtureCardEvent>> GetByFixtureAsync(int fixtureId, bool isHomeTeam)
    {
        // Like GetByCalendarSeasonAsync, this skips rows whose Action is "Delete".
        return await _dbContext.SqliteFixtureCardEvents
            .AsNoTracking()
            .Where(m => m.FederationFixtureId == fixtureId && m.IsHomeTeam == isHomeTeam && m.Action != "Delete")
            .OrderByDescending(m => m.CardTime)
            .ToListAsync()
            .ConfigureAwait(false);
    }
    
    public async Task<IEnumerable<SqliteFixtureCardEvent>> GetByCalendarSeasonAsync(int calendarSeasonId)
    {
        return await _dbContext.SqliteFixtureCardEvents
            .AsNoTracking()
            .Where(m => m.CalendarSeasonId == calendarSeasonId && m.Action != "Delete")
            .ToListAsync()
            .ConfigureAwait(false);
    }    
    
    
    /// <summary>
    /// Stores a new card, then tries to push it to SQL Server straight away. Failures of the push
    /// leave the row pending for the background sync rather than throwing.
    /// </summary>
    public async Task AddAsync(SqliteFixtureCardEvent cardEvent)
    {
        await using var ctx = await _ctxFactory.CreateDbContextAsync();

        // Duplicate guard: match on fixture + member + team + card colour + the same card time.
        // If a duplicate is detected, throw rather than add a second row.
        var existing = await ctx.SqliteFixtureCardEvents
            .Where(c => c.FederationFixtureId == cardEvent.FederationFixtureId
                && c.FixtureMemberId == cardEvent.FixtureMemberId
                && c.IsHomeTeam == cardEvent.IsHomeTeam 
                && c.CardColour == cardEvent.CardColour
                && c.Action != "Delete")
            .ToListAsync().ConfigureAwait(false);
        // The time check runs in memory on the fetched candidates and needs an exact text match,
        // so "10:05" and "10:06" are both inserted.
        if (existing.Any(c => c.CardTime == cardEvent.CardTime))
        {
            throw new InvalidOperationException(
                "Duplicate card detected. A card with the same details already exists.");
        }

        // The flag is set before the first save, so the row stays pending if SQL Server is
        // unreachable or the upsert returns false.
        cardEvent.SyncRequired = true;
        ctx.SqliteFixtureCardEvents.Add(cardEvent);
        await ctx.SaveChangesAsync().ConfigureAwait(false);

        // Refreshing first makes IsReachable reflect the current connection rather than an older
        // check.
        await _sqlServerStatus.RefreshAsync();
        if (!_sqlServerStatus.IsReachable) return;
        var legacyDto = _mapperService.MapSqliteToSqlServerFixtureCardEvent(cardEvent);
        var ok = await _sqlServerFixtureCardEventService
            .UpsertSqlServerFixtureCardEventsAsync(new[] { legacyDto })
            .ConfigureAwait(false);
        // Only a successful upsert clears the flag. The entity is still tracked by ctx, so the
        // second save writes just this change.
        if (ok)
        {
            cardEvent.SyncRequired = false;
            ctx.SqliteFixtureCardEvents.Update(cardEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Inserts the new card locally only, leaving it marked <c>SyncRequired=true</c>
    /// so the background sync pushes it later.
    /// </summary>
    public async Task Add1Async(SqliteFixtureCardEvent cardEvent)
    {
        // Duplicate guard as in AddAsync, but card times within 5 seconds count as the same.
        await using var ctx = _ctxFactory.CreateDbContext();
        var existing = await ctx.SqliteFixtureCardEvents
            .Where(c => c.FederationFixtureId == cardEvent.FederationFixtureId
                && c.FixtureMemberId == cardEvent.FixtureMemberId
                && c.IsHomeTeam == cardEvent.IsHomeTeam 
                && c.CardColour == cardEvent.CardColour
                && c.Action != "Delete")
            .ToListAsync().ConfigureAwait(false);
        // Cards with a null or unparseable time never count as duplicates. For example, existing
        // "10:00:03" and new "10:00:07" differ by 4 s and throw, while "10:00:00" and "10:00:05"
        // differ by exactly 5 s and are inserted.
        if (existing.Any(c => c.CardTime != null && cardEvent.CardTime != null
             && TimeSpan.TryParse(c.CardTime, out var a) && TimeSpan.TryParse(cardEvent.CardTime, out var b)
             && Math.Abs((a - b).TotalSeconds) < 5))
        {
            throw new InvalidOperationException(
                "Duplicate card detected. A card with the same details already exists.");
        }

        cardEvent.SyncRequired = true;
        ctx.SqliteFixtureCardEvents.Add(cardEvent);
        await ctx.SaveChangesAsync().ConfigureAwait(false);
    }

    public async Task AddRangeAsync(IEnumerable<SqliteFixtureCardEvent> cardEvents)
    {
        // Materialising once avoids enumerating the caller's sequence several times.
        var list = cardEvents.ToList();
        if (list.Count == 0) return;

        await using var ctx = _ctxFactory.CreateDbContext();

        // Cards whose FixtureCardEventId already exists among the rows of the same fixtures
        // are not inserted again. An ID that exists only under a different fixture is
        // still inserted, so the primary-key constraint rejects it instead of it being
        // silently overwritten.
        var fixtureIds = list.Select(c => c.FederationFixtureId).Distinct().ToList();
        var existingIds = await ctx.SqliteFixtureCardEvents
            .Where(c => fixtureIds.Contains(c.FederationFixtureId))
            .Select(c => c.FixtureCardEventId)
            .ToHashSetAsync()
            .ConfigureAwait(false);
        // An ID of 0 is always treated as new, whatever the existing IDs are.
        var newOnly = list.Where(c => c.FixtureCardEventId == 0 || !existingIds.Contains(c.FixtureCardEventId)).ToList();
        foreach (var c in newOnly) c.SyncRequired = true;
        // Flags are set only on cards that will be inserted. If every card already exists, nothing
        // is saved.
        if (newOnly.Count == 0) return;
        ctx.SqliteFixtureCardEvents.AddRange(newOnly);
        await ctx.SaveChangesAsync().ConfigureAwait(false);
    }
    
    /// <summary>
    /// Removes the row physically, unlike MarkAsDeletedAsync, so no row is left for the sync pass
    /// to send. An unknown id does nothing.
    /// </summary>
    public async Task DeleteAsync(int id)
    {
        await using var ctx = _ctxFactory.CreateDbContext();
        var cardEvent = await ctx.SqliteFixtureCardEvents
            .FirstOrDefaultAsync(m => m.FixtureCardEventId == id).ConfigureAwait(false);

        if (cardEvent != null)
        {
            ctx.SqliteFixtureCardEvents.Remove(cardEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }
    }
    
    /// <summary>
    /// Soft delete: the row stays, read methods hide it, and SyncRequired lets
    /// GetFixtureCardEventsSyncRequiredAsync pick up the deletion. An unknown id does nothing.
    /// </summary>
    public async Task MarkAsDeletedAsync(int id)
    {
        await using var ctx = _ctxFactory.CreateDbContext();
        var cardEvent = await ctx.SqliteFixtureCardEvents
            .FirstOrDefaultAsync(m => m.FixtureCardEventId == id).ConfigureAwait(false);

        if (cardEvent != null)
        {
            cardEvent.Action = "Delete";
            cardEvent.SyncRequired = true;
            ctx.SqliteFixtureCardEvents.Update(cardEvent);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }
    }
    
    /// <summary>
    /// Removes every row for that side of the fixture, including soft-deleted rows and rows still
    /// waiting to sync.
    /// </summary>
    public async Task DeleteByFixtureAsync(int fixtureId, bool isHomeTeam)
    {
        await using var ctx = _ctxFactory.CreateDbContext();
        var events = await ctx.SqliteFixtureCardEvents
            .Where(m => m.FederationFixtureId == fixtureId && m.IsHomeTeam == isHomeTeam)
            .ToListAsync().ConfigureAwait(false);

        if (events.Count > 0)
        {
            ctx.SqliteFixtureCardEvents.RemoveRange(events);
            await ctx.SaveChangesAsync().ConfigureAwait(false);
        }
    }
    
    /// <summary>
    /// Finds the latest earlier fixture in which the league played at home or away. The strict
    /// "&lt;" excludes fixtures at the same time. If the current or the previous fixture is
    /// missing, the result is empty.
    /// </summary>
    public async Task<IEnumerable<SqliteFixtureCardEvent>> GetPreviousFixtureCardEventsAsync(int currentFixtureId, int leagueId)
    {
        var currentFixture = await _dbContext.SqliteFederationFixtures
            .FirstOrDefaultAsync(f => f.FederationFixtureId == currentFixtureId).ConfigureAwait(false);

        if (currentFixture == null)
            return Array.Empty<SqliteFixtureCardEvent>();

        var previousFixture = await _dbContext.SqliteFederationFixtures
            .Where(f => f.FederationFixtureId != currentFixtureId &&
                        (f.AffiliateLeagueId_Home == leagueId || f.AffiliateLeagueId_Away == leagueId) &&
                        f.FixtureDateTime < currentFixture.FixtureDateTime)
            .OrderByDescending(f => f.FixtureDateTime)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        if (previousFixture == null)
            return Array.Empty<SqliteFixtureCardEvent>();

        // If the league was home in that fixture, the home side's cards are returned, otherwise
        // the away side's. A fixture with the league on both sides counts as home.
        bool prevIsHomeTeam = previousFixture.AffiliateLeagueId_Home == leagueId;

        return await _dbContext.SqliteFixtureCardEvents
            .Where(m => m.FederationFixtureId == previousFixture.FederationFixtureId &&
                        m.IsHomeTeam == prevIsHomeTeam &&
                        m.Action != "Delete")
            .ToListAsync().ConfigureAwait(false);
    }
    
    /// <summary>
    /// No Action filter is applied, so soft-deleted rows are included and deletions reach the sync.
    /// Within each fixture, cards are ordered by CardTime text, newest first.
    /// </summary>
    public async Task<IEnumerable<SqliteFixtureCardEvent>> GetFixtureCardEventsSyncRequiredAsync()
    {
        await using var ctx = _ctxFactory.CreateDbContext();          
        return await ctx.SqliteFixtureCardEvents
            .Where(m => m.SyncRequired == true)
            .OrderBy(m => m.FederationFixtureId)
            .ThenByDescending(m => m.CardTime)
            .ToListAsync().ConfigureAwait(false);
    }
    /// <summary>
    /// Update attaches the detached entity and marks all its columns modified, so the whole row is
    /// overwritten with the caller's values.
    /// </summary>
    public async Task UpdateAsync(SqliteFixtureCardEvent cardEvent)
    {
        // Mark SyncRequired=true on any local change to keep outbound tracking correct.
        cardEvent.SyncRequired = true;
        await using var ctx = _ctxFactory.CreateDbContext();          
        ctx.SqliteFixtureCardEvents.Update(cardEvent);
        await ctx.SaveChangesAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The flags are set before attaching, so every entity in the batch is saved as pending.
    /// </summary>
    public async Task UpdateRangeAsync(IEnumerable<SqliteFixtureCardEvent> cardEvents)
    {
        var list = cardEvents.ToList();
        if (list.Count == 0) return;
        foreach (var c in list) c.SyncRequired = true;
        await using var ctx = _ctxFactory.CreateDbContext();
        ctx.SqliteFixtureCardEvents.UpdateRange(list);
        await ctx.SaveChangesAsync().ConfigureAwait(false);
    }
    
    
    /// <summary>
    /// This is an explicit interface implementation, so it can be called only through
    /// ISqliteFixtureCardEventService.
    /// </summary>
    async Task<IEnumerable<SqliteFixtureCardEvent>> ISqliteFixtureCardEventService.LoadSqliteFixtureCardEventsFromSqlServerAsync(int calendarSeasonId)
    {
        // Pull the season's cards from the API.
        var sqlServerFixtureCardEvents =
            (await _sqlServerFixtureCardEventService.GetSqlServerFixtureCardEventsFromApiAsync(calendarSeasonId))
            .ToList();

        // All local rows of the season are loaded, soft-deleted ones included, so API cards can be
        // matched to them by ID.
        var localExisting = await _dbContext.SqliteFixtureCardEvents
            .AsNoTracking()
            .Where(e => e.CalendarSeasonId == calendarSeasonId)
            .ToListAsync()
            .ConfigureAwait(false);
        // ToDictionary throws if two local rows share a FixtureCardEventId.
        var localById = localExisting.ToDictionary(e => e.FixtureCardEventId);

        // The card-event API DTO carries no member display info. Join the local fixture members
        // on FixtureMemberId to resolve the display name.
        var fixtureIds = sqlServerFixtureCardEvents.Select(s => s.FederationFixtureId).Distinct().ToList();
        var localMembers = await _dbContext.SqliteFixtureMembers
            .AsNoTracking()
            .Where(m => fixtureIds.Contains(m.FederationFixtureId))
            .ToListAsync()
            .ConfigureAwait(false);
        // This also throws if the same FixtureMemberId appears twice among the loaded fixtures.
        var memberByFixtureMemberId = localMembers.ToDictionary(m => m.FixtureMemberId);

        // Whatever the crud service's sync returns is passed back unchanged. The lambda turns each
        // API DTO into the row to store.
        return await _crudService.SyncSqliteFromSqlServerAsync(
            sqlServerFixtureCardEvents,
            s =>
            {
                // The mapped row starts from API values. The local overrides below are then
                // applied on top of it.
                var local = _mapperService.MapSqlToSqliteFixtureCardEvent(s);
                if (localById.TryGetValue(s.FixtureCardEventId, out var existing))
                {
                    // Keep the locally held card colour, and the local member names when present.
                    local.CardColour = existing.CardColour;
                    // Each name field is kept on its own, so a blank local field leaves the mapped
                    // value in place.
                    if (!string.IsNullOrWhiteSpace(existing.MemberFullname)) local.MemberFullname = existing.MemberFullname;
                    if (!string.IsNullOrWhiteSpace(existing.MemberName)) local.MemberName = existing.MemberName;
                    if (!string.IsNullOrWhiteSpace(existing.MemberSurname)) local.MemberSurname = existing.MemberSurname;
                }
                // DTO has no names — resolve from the local fixture-member roster.
                if (string.IsNullOrWhiteSpace(local.MemberFullname)
                    && memberByFixtureMemberId.TryGetValue(s.FixtureMemberId, out var member))
                {
                    local.MemberName = member.Name;
                    local.MemberSurname = member.Surname;
                    // The roster's full name is used when present, otherwise the name and surname
                    // joined. For example, Name null and Surname "Smith" give " Smith", trimmed to
                    // "Smith".
                    local.MemberFullname = member.MemberFullname ?? (member.Name + " " + member.Surname).Trim();
                }
                return local;
            }
        ).ConfigureAwait(false);
    }    
}
