using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerGoalTypeService : SqlServerApiServiceBase, ISqlServerGoalTypeService
{
    public SqlServerGoalTypeService(HttpClient http, IConfiguration config) : base(http, config) { }

    /// <summary>
    /// There is no filter, so every goal type the API returns is read.
    /// </summary>
    public Task<IEnumerable<SqlServerGoalType>> GetSqlServerGoalTypesFromApiAsync() =>
        GetListAsync<SqlServerGoalType>("GoalType/GetGoalTypes");
}
