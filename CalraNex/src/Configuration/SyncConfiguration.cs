namespace CalraNex.Configuration;

/// <summary>
/// Configuration settings for app synchronization
/// </summary>
public class SyncConfiguration
{
    /// <summary>
    /// Whether to use the generic sync service
    /// Default: false
    /// </summary>
    public bool UseGenericSyncService { get; set; }
    
    /// <summary>
    /// Whether to enable detailed sync logging
    /// </summary>
    public bool EnableSyncLogging { get; set; } = true;
    
    /// <summary>
    /// Whether to enable sync metrics tracking
    /// </summary>
    public bool EnableSyncMetrics { get; set; } = true;
    
    /// <summary>
    /// Default batch size for sync operations
    /// </summary>
    public int DefaultBatchSize { get; set; } = 50;
    
    /// <summary>
    /// Maximum number of retry attempts for failed syncs
    /// </summary>
    public int MaxRetryAttempts { get; set; } = 3;
    
    /// <summary>
    /// Timeout in seconds for sync operations
    /// </summary>
    public int SyncTimeoutSeconds { get; set; } = 30;
}
