/*
 * Syncs fixture card events without HTTP: each SQLite row is mapped to a SQL Server shape and
 * handed to the injected ISqlServerFixtureCardEventService for upsert or delete. Both methods
 * throw on null and treat an empty list as success. Any exception from the server service is
 * turned into a logged false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using System.Net.Http.Json;

namespace WelvaDor.Data.Services.ForSyncing;

/// <summary>
/// Service responsible for syncing fixture card events from SQLite to SQL Server
/// </summary>
public class SyncSqliteToSql_FixtureCardEventService : ISyncSqliteToSql_FixtureCardEventService
{
    private readonly ISqlServerFixtureCardEventService _sqlServerFixtureCardEventService;
    private readonly MapperService _mapperService;

    public SyncSqliteToSql_FixtureCardEventService(ISqlServerFixtureCardEventService sqlServerFixtureCardEventService, MapperService mapperService)
    {
        _sqlServerFixtureCardEventService = sqlServerFixtureCardEventService;
        _mapperService = mapperService;
    }

    public async Task<bool> SyncUpFixtureCardEventsBulkAsync(IList<SqliteFixtureCardEvent> cardEvents)
    {
        ArgumentNullException.ThrowIfNull(cardEvents);
        if (cardEvents.Count == 0)
            return true;

        // Mapping goes through MapperService, then FixtureMemberId and FixtureCardEventId are
        // forced to 0 on every item, so no local key values reach the upsert call.
        var serverEvents = cardEvents
            .Select(e =>
            {
                var dto = _mapperService.MapSqliteToSqlServerFixtureCardEvent(e);
                dto.FixtureMemberId = 0;
                dto.FixtureCardEventId = 0;
                return dto;
            })
            .ToList();

        try
        {
            // The upsert service's boolean is returned as is; only an exception is mapped to false
            // here.
            return await _sqlServerFixtureCardEventService.UpsertSqlServerFixtureCardEventsAsync(serverEvents).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SyncSqliteToSql_FixtureCardEventService] Error: {ex.Message}");
            return false;
        }
    }

    public async Task<bool> DeleteFixtureCardEventsFromServerAsync(IList<SqliteFixtureCardEvent> cardEvents)
    {
        ArgumentNullException.ThrowIfNull(cardEvents);
        if (cardEvents.Count == 0)
            return true;

        // Each delete is described by fixture, member, league, home-team flag and recording time,
        // and no id is set on the view. RecordedAt becomes text in the round-trip "o" format,
        // which keeps full fractional seconds.
        var serverViews = cardEvents
            .Select(e => new SqlServerFixtureCardEventView
            {
                FederationFixtureId = e.FederationFixtureId,
                AffiliateMemberV1Id = e.AffiliateMemberV1Id,
                AffiliateLeagueV1Id = e.AffiliateLeagueV1Id,
                IsHomeTeam = e.IsHomeTeam,
                RecordedAt = e.RecordedAt.ToString("o")
            })
            .ToList();

        try
        {
            return await _sqlServerFixtureCardEventService.DeleteSqlServerFixtureCardEventsAsync(serverViews).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[SyncSqliteToSql_FixtureCardEventService] Delete error: {ex.Message}");
            return false;
        }
    }
}
