/*
 * Declares one asynchronous call that returns federation official views fetched from the remote
 * API.
 */
using WelvaDor.Data.Models.SqlServer;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerTechTableAdminOfficialService
    {
        Task<IEnumerable<SqlServerFederationOfficialView>> GetSqlServerTechTableAdminOfficialsFromApiAsync();
    }

}
