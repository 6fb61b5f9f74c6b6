using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerFeatureflagService : SqlServerApiServiceBase, ISqlServerFeatureflagService
{
    public SqlServerFeatureflagService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// There is no filter, so every feature flag the API returns is read at once.
    /// </summary>
    public Task<IEnumerable<SqlServerFeatureflag>> GetSqlServerFeatureflagsFromApiAsync() =>
        GetListAsync<SqlServerFeatureflag>("Featureflag/GetFeatureflags");
}
