/*
 * Declares one async read that returns the SqlServerLeagueStandings rows for a given calendar
 * season id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerLeagueStandingsService
    {
        Task<IEnumerable<SqlServerLeagueStandings>> GetLeagueStandingsByCalendarSeasonAsync(int calendarSeasonId);
    }
}
