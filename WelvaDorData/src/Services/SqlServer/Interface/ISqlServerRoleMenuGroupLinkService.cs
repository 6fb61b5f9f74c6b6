/*
 * Declares one async read of SqlServerRoleMenuGroupLinksView records, filtered by a role name
 * string instead of an id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Models.Dto;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerRoleMenuGroupLinkService
    {
        Task<IEnumerable<SqlServerRoleMenuGroupLinksView>> GetSqlServerRoleMenuGroupLinksFromApiAsync(string sqlServerRoleName);

    }
}
