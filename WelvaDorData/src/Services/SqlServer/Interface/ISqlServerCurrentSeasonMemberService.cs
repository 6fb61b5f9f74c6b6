/*
 * Declares async reads of SqlServerCurrentSeasonMember data: by season, email and role;
 * unfiltered; one member by email; or by affiliate ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerCurrentSeasonMemberService
    {
        Task<IEnumerable<SqlServerCurrentSeasonMember>> GetSqlServerMembersFromApiAsync(int calendarSeasonId, string userEmail, string userRole);

        Task<IEnumerable<SqlServerCurrentSeasonMember>> GetSqlServerCurrentSeasonMembersFromApiAsync();

        Task<SqlServerCurrentSeasonMember> GetSqlServerMemberFromApiAsync(string email);

        /// <summary>
        /// The season id is nullable and defaults to 3, so callers that omit it get season 3.
        /// </summary>
        Task<IEnumerable<SqlServerCurrentSeasonMember>> GetCurrentSeasonMemberByAffiliateAdminsAsync(IEnumerable<int> associationFederationAffiliateIds, int? calendarSeasonId = 3);
    }
}
