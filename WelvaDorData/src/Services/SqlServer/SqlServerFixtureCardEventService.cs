using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFixtureCardEventService : SqlServerApiServiceBase, ISqlServerFixtureCardEventService
{
    public SqlServerFixtureCardEventService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// Reads a whole season's card events in one call.
    /// </summary>
    public Task<IEnumerable<SqlServerFixtureCardEventView>> GetSqlServerFixtureCardEventsFromApiAsync(int calendarSeasonId) =>
        GetListAsync<SqlServerFixtureCardEventView>($"FixtureCardEvent/GetFixtureCardEvents?calendarSeasonId={calendarSeasonId}");

    /// <summary>
    /// The events are enumerated once into a list before sending, so a lazy sequence is not run
    /// again.
    /// </summary>
    public Task<bool> UpsertSqlServerFixtureCardEventsAsync(IEnumerable<SqlServerFixtureCardEventView> cardEvents) =>
        SendAsync(HttpMethod.Post, "FixtureCardEvent/UpsertFixtureCardEvents", cardEvents.ToList());

    // A card is deleted by what its caller matches it on: fixture, member, league, side and recorded time.
    public Task<bool> DeleteSqlServerFixtureCardEventsAsync(IList<SqlServerFixtureCardEventView> cardEvents) =>
        SendAsync(HttpMethod.Post, "FixtureCardEvent/DeleteFixtureCardEvents",
            cardEvents.Select(e => new { e.FederationFixtureId, e.AffiliateMemberV1Id, e.AffiliateLeagueV1Id, e.IsHomeTeam, e.RecordedAt }).ToList());
}
