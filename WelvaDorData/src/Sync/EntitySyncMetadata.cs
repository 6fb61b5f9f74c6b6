namespace WelvaDor.Data.Sync;

/// <summary>
/// Metadata for entity synchronization
/// </summary>
public class EntitySyncMetadata
{
    /// <summary>
    /// Unique name for the entity type (e.g., "ClubStatsForTeamRegistration")
    /// </summary>

    public required string EntityName { get; init; }
    /// <summary>
    /// User-friendly name for logging and display
    /// </summary>
    public string FriendlyName { get; set; }

    /// <summary>
    /// CLR type of the entity
    /// </summary>
    public required Type EntityType { get; set; }

    /// <summary>
    /// Sync priority (higher numbers sync first)
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    /// Default batch size for this entity type
    /// </summary>
    public int DefaultBatchSize { get; set; } = 50;

    /// <summary>
    /// Current batch size (can be overridden at runtime)
    /// </summary>
    public int BatchSize { get; set; } = 50;

    /// <summary>
    /// Maximum retry attempts before giving up
    /// </summary>
    public int MaxRetries { get; set; } = 3;

    /// <summary>
    /// Operation timeout in seconds
    /// </summary>
    public int TimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Whether online connectivity check is required
    /// </summary>
    public bool RequiresOnlineCheck { get; init; } = true;

    /// <summary>
    /// Whether network connectivity is required for this entity
    /// </summary>
    public bool RequiresConnectivity { get; set; } = true;

    /// <summary>
    /// Additional metadata tags
    /// </summary>
    public List<string> Tags { get; set; } = new();

}
