/*
 * Declares a season-scoped read and a bool-returning bulk upsert of SqlServerFixtureMemberView
 * records; there is no delete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFixtureMemberService
    {
        Task<IEnumerable<SqlServerFixtureMemberView>> GetSqlServerFixtureMembersFromApiAsync(int calendarSeasonId);
        Task<bool> UpsertSqlServerFixtureMembersAsync(IEnumerable<SqlServerFixtureMemberView> fixtureMembers);
    }
}
