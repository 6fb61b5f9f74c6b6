using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFixturePenaltyStrokeEventService : SqlServerApiServiceBase, ISqlServerFixturePenaltyStrokeEventService
{
    public SqlServerFixturePenaltyStrokeEventService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// Same resource as the season read, filtered by fixture instead, and returned as a List.
    /// </summary>
    public async Task<List<SqlServerFixturePenaltyStrokeEvent>> GetByFederationFixtureIdAsync(int federationFixtureId) =>
        (await GetListAsync<SqlServerFixturePenaltyStrokeEvent>($"FixturePenaltyStrokeEvent/GetFixturePenaltyStrokeEvents?federationFixtureId={federationFixtureId}").ConfigureAwait(false)).ToList();

    public Task<IEnumerable<SqlServerFixturePenaltyStrokeEvent>> GetSqlServerFixturePenaltyStrokeEventsFromApiAsync(int calendarSeasonId) =>
        GetListAsync<SqlServerFixturePenaltyStrokeEvent>($"FixturePenaltyStrokeEvent/GetFixturePenaltyStrokeEvents?calendarSeasonId={calendarSeasonId}");

    /// <summary>
    /// The events are enumerated once into a list before the POST.
    /// </summary>
    public Task<bool> UpsertSqlServerFixturePenaltyStrokeEventsAsync(IEnumerable<SqlServerFixturePenaltyStrokeEvent> events) =>
        SendAsync(HttpMethod.Post, "FixturePenaltyStrokeEvent/UpsertFixturePenaltyStrokeEvents", events.ToList());

    /// <summary>
    /// Deletion posts whole events, not the reduced key fields that card and goal deletes send.
    /// </summary>
    public Task<bool> DeleteSqlServerFixturePenaltyStrokeEventsAsync(IEnumerable<SqlServerFixturePenaltyStrokeEvent> events) =>
        SendAsync(HttpMethod.Post, "FixturePenaltyStrokeEvent/DeleteFixturePenaltyStrokeEvents", events.ToList());
}
