/*
 * Declares one parameterless async read that returns a collection of SqlServerFederationVenue
 * records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    public interface ISqlServerFederationVenueService
    {
        Task<IEnumerable<SqlServerFederationVenue>> GetSqlServerFederationVenuesFromApiAsync();
    }
}
