/*
 * Carries the outcome of syncing one entity type, built through three factory methods or the
 * shared Empty value; properties are init-only, so their values are set only at creation.
 */
namespace WelvaDor.Data.Sync;

/// <summary>
/// Represents the outcome of a sync operation for a single entity type.
/// </summary>
public class SyncResult
{
    public bool Success           { get; init; }
    public int ProcessedCount    { get; init; }
    public int SuccessCount      { get; init; }
    public int FailureCount      { get; init; }
    public List<string> Errors   { get; init; } = new();
    public string EntityName     { get; init; }
    public TimeSpan Duration     { get; init; }
    public DateTime StartedAt     { get; init; }

    /// <summary>
    /// Counts every item as a success, leaving Errors empty and FailureCount at zero.
    /// </summary>
    public static SyncResult CreateSuccess(string entityName, int count, TimeSpan duration, DateTime startedAt)
    {
        return new SyncResult
        {
            Success = true,
            EntityName = entityName,
            ProcessedCount = count,
            SuccessCount = count,
            Duration = duration,
            StartedAt = startedAt
        };
    }

    /// <summary>
    /// The whole count is recorded as failed and SuccessCount stays zero; error becomes the single
    /// entry in Errors.
    /// </summary>
    public static SyncResult CreateFailure(string entityName, int count, string error, TimeSpan duration, DateTime startedAt)
    {
        return new SyncResult
        {
            Success = false,
            EntityName = entityName,
            ProcessedCount = count,
            FailureCount = count,
            Errors = new List<string> { error },
            Duration = duration,
            StartedAt = startedAt
        };
    }

    /// <summary>
    /// Example: successCount 8 and failureCount 2 give ProcessedCount 10 and Success false; 8 and 0
    /// give Success true, with error still stored in Errors.
    /// </summary>
    public static SyncResult CreatePartial(string entityName, int successCount, int failureCount, string error, TimeSpan duration, DateTime startedAt)
    {
        return new SyncResult
        {
            Success = failureCount == 0,           // any failure means not a full success
            EntityName = entityName,
            ProcessedCount = successCount + failureCount,
            SuccessCount = successCount,
            FailureCount = failureCount,
            Errors = new List<string> { error },
            Duration = duration,
            StartedAt = startedAt
        };
    }

    /// <summary>
    /// Each read returns the same instance, with Success true, counts at zero and EntityName null.
    /// </summary>
    public static SyncResult Empty { get; } = new() { Success = true };
}
