using WelvaDor.Data.Interfaces;

namespace WelvaDor.Data.Sync;

/// <summary>
/// Configuration for syncing a specific entity type
/// </summary>
/// <typeparam name="TEntity">The entity type to sync</typeparam>
public class EntitySyncConfiguration<TEntity> where TEntity : class, ISyncableEntity
{
    /// <summary>
    /// Unique identifier for the entity type (used for logging and metadata)
    /// </summary>
    public required string EntityName { get; init; }

    /// <summary>
    /// Engineered name for the entity type (used for logging and metadata)
    /// </summary>
    public string EntityType { get; set; } = typeof(TEntity).Name;

    /// <summary>
    /// Metadata for metrics and logging
    /// </summary>
    public required EntitySyncMetadata Metadata { get; set; }

    /// <summary>
    /// Sync priority (higher priorities execute first)
    /// </summary>
    public int Priority { get; init; } = 0;

    /// <summary>
    /// Batch size for upload operations
    /// </summary>
    public int BatchSize { get; init; } = 50;

    /// <summary>
    /// Whether this entity requires online connectivity check
    /// </summary>
    public bool RequiresOnlineCheck { get; init; } = true;

    /// <summary>
    /// Retrieves pending entities to be synced (Synchronous)
    /// </summary>
    public Func<Task<IEnumerable<TEntity>>>? GetPendingEntities { get; init; }

    /// <summary>
    /// Alternative async method for getting pending entities with service provider context
    /// </summary>
    public Func<IServiceProvider, Task<IEnumerable<TEntity>>>? GetPendingEntitiesAsync { get; set; }

    /// <summary>
    /// Gets count of pending entities (for pre-checks)
    /// </summary>
    public Func<IServiceProvider, Task<int>>? GetPendingCountAsync { get; set; }

    /// <summary>
    /// Uploads a single entity to remote provider
    /// </summary>
    public Func<TEntity, IServiceProvider, Task<bool>>? UpsertToRemoteAsync { get; set; }

    /// <summary>
    /// Uploads multiple entities in bulk (preferred for efficiency)
    /// </summary>
    public Func<IEnumerable<TEntity>, IServiceProvider, Task<bool>>? BulkUpsertToRemoteAsync { get; set; }

    /// <summary>
    /// Updates local entity after successful upload
    /// </summary>
    public Func<TEntity, IServiceProvider, Task>? UpdateLocalAsync { get; set; }

    /// <summary>
    /// Batch update local flags for successfully synced entities
    /// </summary>
    public Func<IEnumerable<TEntity>, Task>? UpdateLocalFlags { get; init; }

    /// <summary>
    /// Additional validation before sync (optional)
    /// </summary>
    public Func<IServiceProvider, Task<bool>>? CanSyncAsync { get; set; }

    /// <summary>
    /// Handles sync failure for a specific entity
    /// </summary>
    public Func<TEntity, Exception, IServiceProvider, Task>? OnSyncFailedAsync { get; set; }

    /// <summary>
    /// Validates configuration completeness
    /// </summary>
    public void Validate()
    {
        // Only the name and the metadata are checked. Every delegate may be null, so callers must
        // test each one before invoking it. An empty or whitespace-only name fails here.
        if (string.IsNullOrWhiteSpace(EntityName))
            throw new InvalidOperationException("EntityName cannot be null or empty");

        // Priority, BatchSize and RequiresOnlineCheck here are separate from the same-named values
        // on Metadata. This check does not compare them, so the two may disagree.
        if (Metadata == null)
            throw new InvalidOperationException("Metadata cannot be null");
    }
}
