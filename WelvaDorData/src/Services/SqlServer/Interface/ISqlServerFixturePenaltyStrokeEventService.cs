/*
 * Declares operations on the SqlServerFixturePenaltyStrokeEvent entity, not a view type: reads by
 * fixture or by season, plus bool-returning bulk upsert and delete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFixturePenaltyStrokeEventService
    {
        /// <summary>
        /// This is the only read that returns a concrete List, and it is keyed by federation
        /// fixture id, not by season.
        /// </summary>
        Task<List<SqlServerFixturePenaltyStrokeEvent>> GetByFederationFixtureIdAsync(int federationFixtureId);
        Task<IEnumerable<SqlServerFixturePenaltyStrokeEvent>> GetSqlServerFixturePenaltyStrokeEventsFromApiAsync(int calendarSeasonId);
        Task<bool> UpsertSqlServerFixturePenaltyStrokeEventsAsync(IEnumerable<SqlServerFixturePenaltyStrokeEvent> events);
        Task<bool> DeleteSqlServerFixturePenaltyStrokeEventsAsync(IEnumerable<SqlServerFixturePenaltyStrokeEvent> events);
    }
}
