/*
 * Declares one async add of a SqlServerLocalToRemoteDatabaseLoad record and reports the outcome as
 * a bool.
 */
using System.Threading.Tasks;

using WelvaDor.Data.Models;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerLocalToRemoteDatabaseLoadService
    {
        Task<bool> AddSqlServerLocalToRemoteDatabaseLoadAsync(SqlServerLocalToRemoteDatabaseLoad sqlServerLocal);
    }
}
