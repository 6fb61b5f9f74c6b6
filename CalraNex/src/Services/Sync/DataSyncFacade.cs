/*
 * Routes each sync operation either to the generic sync service or to a legacy path, depending on
 * the UseGenericSyncService option, which is checked again on every call. On the legacy side,
 * single-entity sync still hands off to the generic service. Bulk sync and per-type pending sync
 * return a failure result without syncing anything, full pending processing runs the legacy
 * pending service, and the pending count is 0. Legacy paths turn exceptions into SyncResult
 * failures carrying the start time and elapsed time. Generic-path calls are awaited without a
 * catch, so their exceptions reach the caller.
 */
using CalraNex.Configuration;
using WelvaDor.Data.Interfaces;
using WelvaDor.Data.Sync;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;

namespace CalraNex.Services.Sync;

/// <summary>
/// Facade that routes sync operations to either legacy services or the new generic service
/// based on configuration. This enables safe feature flag rollout.
/// </summary>
public class DataSyncFacade
{
    private readonly IOptions<SyncConfiguration> _syncConfig;
    private readonly IDataSyncUpService _legacyDataSyncUpService;
    private readonly IPendingEntitySyncService _legacyPendingEntitySyncService;
    private readonly IGenericDataSyncService _genericDataSyncService;
    private readonly ILogger<DataSyncFacade> _logger;

    /// <summary>
    /// Read through IOptions on each access rather than cached in a field, so every public method
    /// picks its route at call time from whatever the options object returns.
    /// </summary>
    private bool UseGenericSync => _syncConfig.Value.UseGenericSyncService;

    public DataSyncFacade(
        IOptions<SyncConfiguration> syncConfig,
        IDataSyncUpService legacyDataSyncUpService,
        IPendingEntitySyncService legacyPendingEntitySyncService,
        IGenericDataSyncService genericDataSyncService,
        ILogger<DataSyncFacade> logger)
    {
        _syncConfig = syncConfig;
        _legacyDataSyncUpService = legacyDataSyncUpService;
        _legacyPendingEntitySyncService = legacyPendingEntitySyncService;
        _genericDataSyncService = genericDataSyncService;
        _logger = logger;
    }

    #region Single Entity Sync Operations

    /// <summary>
    /// Only the legacy branch catches exceptions; on the generic branch a throw from the service
    /// propagates unchanged to the caller.
    /// </summary>
    public async Task<SyncResult> SyncEntityAsync<TEntity>(TEntity entity) 
        where TEntity : class, ISyncableEntity
    {
        if (UseGenericSync)
        {
            _logger.LogDebug("[DataSyncFacade] Routing single entity sync to generic service for {EntityType}", typeof(TEntity).Name);
            return await _genericDataSyncService.SyncEntityAsync(entity);
        }
        else
        {
            _logger.LogDebug("[DataSyncFacade] Routing single entity sync to legacy service for {EntityType}", typeof(TEntity).Name);
            return await SyncEntityLegacyAsync(entity);
        }
    }

    private async Task<SyncResult> SyncEntityLegacyAsync<TEntity>(TEntity entity) 
        where TEntity : class, ISyncableEntity
    {
        // Captured before any work so that a failure result reports the full time of the attempt,
        // measured as now minus this value.
        var startedAt = DateTime.UtcNow;
        var entityTypeName = typeof(TEntity).Name;
        
        try
        {
            // No legacy mapping exists, so fall back to the generic service
            _logger.LogInformation("[DataSyncFacade] No legacy mapping for {EntityType}; falling back to generic service.", entityTypeName);
            // Even with the flag off, a single entity is synced by the generic service, so both
            // branches of SyncEntityAsync reach the same service for single entities.
            return await _genericDataSyncService.SyncEntityAsync(entity);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[DataSyncFacade] Error in legacy sync for {EntityType}", entityTypeName);
            // The count is 1 because exactly one entity was involved; the duration is computed at
            // the moment of failure.
            return SyncResult.CreateFailure(entityTypeName, 1, ex.Message, DateTime.UtcNow - startedAt, startedAt);
        }
    }

    #endregion

    #region Bulk Entity Sync Operations

    public async Task<SyncResult> SyncEntitiesBulkAsync<TEntity>(IEnumerable<TEntity> entities) 
        where TEntity : class, ISyncableEntity
    {
        if (UseGenericSync)
        {
            _logger.LogDebug("[DataSyncFacade] Routing bulk entity sync to generic service for {EntityType}", typeof(TEntity).Name);
            return await _genericDataSyncService.SyncEntitiesBulkAsync(entities);
        }
        else
        {
            _logger.LogDebug("[DataSyncFacade] Routing bulk entity sync to legacy service for {EntityType}", typeof(TEntity).Name);
            return await SyncEntitiesBulkLegacyAsync(entities);
        }
    }

    private async Task<SyncResult> SyncEntitiesBulkLegacyAsync<TEntity>(IEnumerable<TEntity> entities) 
        where TEntity : class, ISyncableEntity
    {
        var startedAt = DateTime.UtcNow;
        var entityTypeName = typeof(TEntity).Name;
        // Materialised once so the count is available to both return paths without enumerating the
        // caller's sequence twice; for example, 25 entities give a failure result with count 25.
        var entityList = entities.ToList();

        try
        {
            // Legacy services don't have bulk methods
            _logger.LogWarning("[DataSyncFacade] Legacy bulk sync not fully implemented for {EntityType}. Consider enabling UseGenericSyncService or implementing specific legacy mapping.", entityTypeName);
            
            // Nothing is synced here; the result is a failure for the whole batch size, so callers
            // that check success see every legacy bulk call fail.
            return SyncResult.CreateFailure(entityTypeName, entityList.Count, "Legacy bulk sync method not mapped for this entity type", DateTime.UtcNow - startedAt, startedAt);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[DataSyncFacade] Error in legacy bulk sync for {EntityType}", entityTypeName);
            return SyncResult.CreateFailure(entityTypeName, entityList.Count, ex.Message, DateTime.UtcNow - startedAt, startedAt);
        }
    }

    #endregion

    #region Pending Entity Operations

    /// <summary>
    /// With the flag off, this delegates to the legacy pending service, which returns no count. The
    /// result is then labelled "All Entities (Legacy)" and reports 0 entities, whether it succeeds
    /// or fails.
    /// </summary>
    public async Task<SyncResult> ProcessAllPendingAsync()
    {
        if (UseGenericSync)
        {
            _logger.LogInformation("[DataSyncFacade] Routing pending entity processing to generic service");
            return await _genericDataSyncService.ProcessAllPendingAsync();
        }
        else
        {
            _logger.LogInformation("[DataSyncFacade] Routing pending entity processing to legacy PendingEntitySyncService");
            var startedAt = DateTime.UtcNow;
            
            try
            {
                await _legacyPendingEntitySyncService.ProcessPendingUpdatesAsync();
                
                var duration = DateTime.UtcNow - startedAt;
                // The duration is logged as a millisecond double, for example 1.5 seconds is
                // logged as 1500.
                _logger.LogInformation("[DataSyncFacade] Legacy pending entity processing completed in {Duration}ms", duration.TotalMilliseconds);
                
                // Reaching this line only means ProcessPendingUpdatesAsync returned without
                // throwing; the 0 is not a measured number of synced entities.
                return SyncResult.CreateSuccess("All Entities (Legacy)", 0, duration, startedAt);
            }
            catch (Exception ex)
            {
                var duration = DateTime.UtcNow - startedAt;
                _logger.LogError(ex, "[DataSyncFacade] Error in legacy pending entity processing");
                
                return SyncResult.CreateFailure("All Entities (Legacy)", 0, ex.Message, duration, startedAt);
            }
        }
    }

    public async Task<SyncResult> SyncPendingEntitiesAsync<TEntity>() 
        where TEntity : class, ISyncableEntity
    {
        if (UseGenericSync)
        {
            _logger.LogDebug("[DataSyncFacade] Routing pending entity sync to generic service for {EntityType}", typeof(TEntity).Name);
            return await _genericDataSyncService.SyncPendingEntitiesAsync<TEntity>();
        }
        else
        {
            _logger.LogDebug("[DataSyncFacade] Routing pending entity sync to legacy service for {EntityType}", typeof(TEntity).Name);
            return await SyncPendingEntitiesLegacyAsync<TEntity>();
        }
    }

    private async Task<SyncResult> SyncPendingEntitiesLegacyAsync<TEntity>() 
        where TEntity : class, ISyncableEntity
    {
        var startedAt = DateTime.UtcNow;
        var entityTypeName = typeof(TEntity).Name;

        try
        {
            _logger.LogWarning("[DataSyncFacade] Legacy pending entity sync not fully implemented for {EntityType}. Consider enabling UseGenericSyncService or implementing specific legacy mapping.", entityTypeName);
            // The count is 0 because no entities are loaded for this type on the legacy path; the
            // outcome is always failure with a fixed message.
            return SyncResult.CreateFailure(entityTypeName, 0, "Legacy pending sync method not mapped for this entity type", DateTime.UtcNow - startedAt, startedAt);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[DataSyncFacade] Error in legacy pending sync for {EntityType}", entityTypeName);
            return SyncResult.CreateFailure(entityTypeName, 0, ex.Message, DateTime.UtcNow - startedAt, startedAt);
        }
    }

    #endregion

    #region Diagnostics and Monitoring

    /// <summary>
    /// The entityType string is passed straight through to the generic service; with the flag off,
    /// 0 is returned and cannot be told apart from a type with nothing pending.
    /// </summary>
    public async Task<int> GetPendingSyncCountAsync(string entityType)
    {
        if (UseGenericSync)
        {
            _logger.LogDebug("[DataSyncFacade] Routing pending count query to generic service for {EntityType}", entityType);
            return await _genericDataSyncService.GetPendingSyncCountAsync(entityType);
        }
        else
        {
            _logger.LogDebug("[DataSyncFacade] Pending count query not available in legacy services for {EntityType}, returning 0", entityType);
            // Legacy services don't have a pending count method
            return 0;
        }
    }

    /// <summary>
    /// Builds a new dictionary on each call from the current option values, boxing the bool and
    /// numeric settings as object; later option changes do not alter a dictionary already returned.
    /// </summary>
    public Dictionary<string, object> GetDiagnostics()
    {
        return new Dictionary<string, object>
        {
            ["UseGenericSyncService"] = UseGenericSync,
            ["EnableSyncLogging"] = _syncConfig.Value.EnableSyncLogging,
            ["EnableSyncMetrics"] = _syncConfig.Value.EnableSyncMetrics,
            ["DefaultBatchSize"] = _syncConfig.Value.DefaultBatchSize,
            ["MaxRetryAttempts"] = _syncConfig.Value.MaxRetryAttempts,
            ["SyncTimeoutSeconds"] = _syncConfig.Value.SyncTimeoutSeconds
        };
    }

    #endregion
}
