using WelvaDor.Data.Interfaces;
using WelvaDor.Data.Sync;

namespace CalraNex.Services;

/// <summary>
/// Generic service for synchronizing any syncable entity between SQLite and remote SQL Server via REST API
/// </summary>
public interface IGenericDataSyncService
{
    /// <summary>
    /// Syncs a single entity to the remote database
    /// </summary>
    /// <typeparam name="TEntity">The entity type to sync</typeparam>
    /// <param name="entity">The entity to sync</param>
    /// <returns>The result of the sync operation</returns>
    Task<SyncResult> SyncEntityAsync<TEntity>(TEntity entity) where TEntity : class, ISyncableEntity;

    /// <summary>
    /// Syncs multiple entities to the remote database in bulk
    /// </summary>
    /// <typeparam name="TEntity">The entity type to sync</typeparam>
    /// <param name="entities">The entities to sync</param>
    /// <returns>The result of the bulk sync operation</returns>
    Task<SyncResult> SyncEntitiesBulkAsync<TEntity>(IEnumerable<TEntity> entities) where TEntity : class, ISyncableEntity;

    /// <summary>
    /// Gets the count of pending (unsynced) entities for a specific type
    /// </summary>
    /// <param name="entityType">The entity type name</param>
    /// <returns>The count of pending entities</returns>
    Task<int> GetPendingSyncCountAsync(string entityType);

    /// <summary>
    /// Processes all pending entities of all registered syncable types
    /// </summary>
    /// <returns>The overall result of the sync operation</returns>
    Task<SyncResult> ProcessAllPendingAsync();

    /// <summary>
    /// Synchronizes all pending entities of a specific type to the remote database
    /// </summary>
    /// <typeparam name="TEntity">The entity type to sync</typeparam>
    /// <returns>The result of the sync operation</returns>
    Task<SyncResult> SyncPendingEntitiesAsync<TEntity>() where TEntity : class, ISyncableEntity;
}
