using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerLeagueService : SqlServerApiServiceBase, ISqlServerLeagueService
{
    public SqlServerLeagueService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// There is no filter, so every league the API returns is read in one call.
    /// </summary>
    public Task<IEnumerable<SqlServerLeague>> GetSqlServerLeaguesFromApiAsync() =>
        GetListAsync<SqlServerLeague>("League/GetLeagues");
}
