/*
 * Declares a season-scoped read and a bool-returning bulk upsert of
 * SqlServerFixturePenaltyEventView records; there is no delete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFixturePenaltyEventService
    {
        Task<IEnumerable<SqlServerFixturePenaltyEventView>> GetSqlServerFixturePenaltyEventsFromApiAsync(int calendarSeasonId);
        Task<bool> UpsertSqlServerFixturePenaltyEventsAsync(IEnumerable<SqlServerFixturePenaltyEventView> penaltyEvents);
    }
}
