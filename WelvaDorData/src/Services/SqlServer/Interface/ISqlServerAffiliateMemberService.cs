/*
 * Declares one async read of SqlServerAffiliateMember records for a single calendar season id,
 * with no write operations.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerAffiliateMemberService
    {
        Task<IEnumerable<SqlServerAffiliateMember>> GetSqlServerAffiliateMembersFromApiAsync(int calendarSeasonId);
    }
}
