/*
 * Declares async reads of SqlServerAspNetUserView data: one record looked up by member id, and an
 * unfiltered collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerAspNetUserService
    {        
        Task<SqlServerAspNetUserView> GetAspNetUserByMemberIdAsync(int memberId);

        Task<IEnumerable<SqlServerAspNetUserView>> GetSqlServerAspNetUsersFromApiAsync();
    }
}
