/*
 * Declares a season-scoped read, a bulk upsert and a bulk delete of SqlServerFixtureCardEventView
 * records; both writes return a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFixtureCardEventService
    {
        Task<IEnumerable<SqlServerFixtureCardEventView>> GetSqlServerFixtureCardEventsFromApiAsync(int calendarSeasonId);
        Task<bool> UpsertSqlServerFixtureCardEventsAsync(IEnumerable<SqlServerFixtureCardEventView> cardEvents);

        /// <summary>
        /// Delete takes an IList, while upsert accepts any IEnumerable.
        /// </summary>
        Task<bool> DeleteSqlServerFixtureCardEventsAsync(IList<SqlServerFixtureCardEventView> cardEvents);
    }
}
