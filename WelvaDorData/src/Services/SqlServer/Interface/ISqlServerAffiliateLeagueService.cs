/*
 * Declares async add, update, delete and read of SqlServerAffiliateLeague records; reads are keyed
 * by affiliate id, and optionally by season.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerAffiliateLeagueService
    {
        Task<IEnumerable<SqlServerAffiliateLeague>> GetSqlServerAffiliateLeaguesFromApiAsync(int associationFederationAffiliateId);

        /// <summary>
        /// This overload takes many affiliate ids plus one season id, so one call covers several
        /// affiliates.
        /// </summary>
        Task<IEnumerable<SqlServerAffiliateLeague>> GetSqlServerAffiliateLeaguesFromApiAsync(IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId);
        Task<bool> AddSqlServerAffiliateLeagueAsync(SqlServerAffiliateLeague affiliateLeague);

        /// <summary>
        /// Delete takes five values instead of one key: league id, gender, season, name and
        /// affiliate id.
        /// </summary>
        Task<bool> DeleteSqlServerAffiliateLeagueAsync(int leagueId, int genderId, int calendarSeasonId, string leagueName, int associationFederationAffiliateId);

        Task<bool> UpdateSqlServerAffiliateLeagueAsync(SqlServerAffiliateLeague affiliateLeague);

    }
}
