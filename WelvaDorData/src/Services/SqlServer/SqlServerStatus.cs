/*
 * Caches the result of the online check in IsReachable. InitializeAsync and RefreshAsync both run
 * the check through the injected ISqlServerOnlineStatusService and store only whether its status
 * is Online.
 */
namespace WelvaDor.Data.Services.SqlServer;

/// <summary>
/// Holds whether the server answered the last online check; false until the first check.
/// </summary>
public class SqlServerStatus : ISqlServerStatus
{
    private readonly ISqlServerOnlineStatusService _onlineStatusService;

    public SqlServerStatus(ISqlServerOnlineStatusService onlineStatusService)
    {
        _onlineStatusService = onlineStatusService;
    }

    public bool IsReachable { get; private set; }

    public Task InitializeAsync(CancellationToken cancellationToken = default) => RefreshAsync(cancellationToken);

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // WaitAsync only stops the waiting. On cancellation it throws before the assignment, so
        // IsReachable keeps its old value while the check itself runs on.
        var result = await _onlineStatusService.CheckSqlServerOnlineStatusAsync().WaitAsync(cancellationToken).ConfigureAwait(false);
        IsReachable = result.status == SqlServerOnlineStatusResultStatus.Online;
    }
}
