/*
 * Declares reads of SqlServerFederationOfficialView lists (all officials, and tech-table admins)
 * and bool-returning upsert and delete that take a FederationOfficialDto instead of the view.
 */
using System.Collections.Generic;
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Models.SqlServer;

using System.Threading.Tasks;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFederationOfficialService
    {
        Task<IEnumerable<SqlServerFederationOfficialView>> GetSqlServerFederationOfficialsFromApiAsync();

        Task<IEnumerable<SqlServerFederationOfficialView>> GetSqlServerTechTableAdminOfficialsFromApiAsync();

        Task<bool> UpsertOfficialToRemoteAsync(FederationOfficialDto official);

        Task<bool> DeleteOfficialFromRemoteAsync(FederationOfficialDto official);

    }
}
