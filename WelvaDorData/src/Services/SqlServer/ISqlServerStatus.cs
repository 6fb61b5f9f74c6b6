namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Contract holding server reachability; IsReachable reflects the last check.
/// </summary>
public interface ISqlServerStatus
{
    /// <summary>
    /// Gets a value indicating whether the SQL Server is reachable.
    /// </summary>
    bool IsReachable { get; }

    /// <summary>
    /// Initializes the service and checks if SQL Server is accessible.
    /// </summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Refreshes the connectivity status.
    /// </summary>
    Task RefreshAsync(CancellationToken cancellationToken = default);
}
