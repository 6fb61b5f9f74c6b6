using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFederationVenueService : SqlServerApiServiceBase, ISqlServerFederationVenueService
{
    public SqlServerFederationVenueService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// There is no filter, so every federation venue the API returns is read in one call.
    /// </summary>
    public Task<IEnumerable<SqlServerFederationVenue>> GetSqlServerFederationVenuesFromApiAsync() =>
        GetListAsync<SqlServerFederationVenue>("FederationVenue/GetFederationVenues");
}
