using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerLeagueStandingsService : SqlServerApiServiceBase, ISqlServerLeagueStandingsService
{
    public SqlServerLeagueStandingsService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// Filtered only by season, so no league id narrows the rows returned.
    /// </summary>
    public Task<IEnumerable<SqlServerLeagueStandings>> GetLeagueStandingsByCalendarSeasonAsync(int calendarSeasonId) =>
        GetListAsync<SqlServerLeagueStandings>($"LeagueStandings/GetLeagueStandingsByCalendarSeason?calendarSeasonId={calendarSeasonId}");
}
