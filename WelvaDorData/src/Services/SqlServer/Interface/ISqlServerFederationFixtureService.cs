/*
 * Declares fixture operations: reads by federation and season, a bulk upsert that returns a bool,
 * a single lookup, and a synchronous ClearCache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFederationFixtureService
    {
        Task<IEnumerable<SqlServerFederationFixture>> GetSqlServerFederationFixturesFromApiAsync(int federationId, int calendarSeasonId);
        Task<bool> UpsertSqlServerFederationFixturesAsync(IEnumerable<SqlServerFederationFixture> federationFixtures);
        void ClearCache();
        /// <summary>
        /// The single-fixture lookup takes a FederationFixtureLookupDto instead of separate ids.
        /// </summary>
        Task<SqlServerFederationFixture> GetSqlServerFederationFixtureFromApiAsync(FederationFixtureLookupDto federationFixtureLookupDto);
    }
}
