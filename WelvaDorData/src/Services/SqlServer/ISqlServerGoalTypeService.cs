using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Contract for fetching goal types from the server.
/// </summary>
public interface ISqlServerGoalTypeService
{
    Task<IEnumerable<SqlServerGoalType>> GetSqlServerGoalTypesFromApiAsync();
}
