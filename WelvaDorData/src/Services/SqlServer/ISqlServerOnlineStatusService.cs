using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Contract for checking whether the server is online.
/// </summary>
public interface ISqlServerOnlineStatusService
{
    Task<SqlServerOnlineStatusResult> CheckSqlServerOnlineStatusAsync();
}
