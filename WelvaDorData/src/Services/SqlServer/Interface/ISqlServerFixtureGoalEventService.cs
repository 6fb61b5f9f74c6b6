/*
 * Declares a season-scoped read, a bulk upsert and a bulk delete of SqlServerFixtureGoalEventView
 * records; both writes return a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFixtureGoalEventService
    {
        Task<IEnumerable<SqlServerFixtureGoalEventView>> GetSqlServerFixtureGoalEventsFromApiAsync(int calendarSeasonId);
        Task<bool> UpsertSqlServerFixtureGoalEventsAsync(IEnumerable<SqlServerFixtureGoalEventView> goalEvents);

        /// <summary>
        /// Delete takes an IList, while upsert accepts any IEnumerable.
        /// </summary>
        Task<bool> DeleteSqlServerFixtureGoalEventsAsync(IList<SqlServerFixtureGoalEventView> goalEvents);
    }
}
