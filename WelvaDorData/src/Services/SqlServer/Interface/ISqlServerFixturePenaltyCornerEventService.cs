/*
 * Declares a season-scoped read and a bool-returning bulk upsert of
 * SqlServerFixturePenaltyCornerEventView records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFixturePenaltyCornerEventService
    {
        Task<IEnumerable<SqlServerFixturePenaltyCornerEventView>> GetSqlServerFixturePenaltyCornerEventsFromApiAsync(int calendarSeasonId);
        Task<bool> UpsertSqlServerFixturePenaltyCornerEventsAsync(IEnumerable<SqlServerFixturePenaltyCornerEventView> penaltyCornerEvents);
        /// <summary>
        /// Unlike the bulk upsert, delete removes one event, identified by its integer id.
        /// </summary>
        Task<bool> DeleteSqlServerFixturePenaltyCornerEventAsync(int fixturePenaltyCornerEventId);
    }
}
