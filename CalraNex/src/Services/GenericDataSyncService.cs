/*
 * Pushes locally stored syncable entities to a remote server, with each entity type's behaviour
 * (upsert, local update, pending lookup, validation, failure handling) supplied as delegates by a
 * configuration object from the registry. A sync runs one entity, a list, the pending set of one
 * type, or the pending sets of all registered types. ProcessAllPendingAsync orders types by
 * priority and uses reflection to call SyncPendingEntitiesAsync for each. That method loads
 * pending entities and hands them to SyncEntitiesBulkAsync. Bulk syncs of the same entity type run
 * one at a time under a per-type semaphore, but the single-entity path takes no lock.
 */
using WelvaDor.Data.Interfaces;
using WelvaDor.Data.Sync;
using CalraNex.Services.Sync;
using Microsoft.Extensions.Logging;
using System.Collections;
using System.Diagnostics;

namespace CalraNex.Services;

/// <summary>
/// Unified service for synchronizing entities from local SQLite to remote SQL Server,
/// using entity sync configurations from the registry.
/// </summary>
public class GenericDataSyncService : IGenericDataSyncService
{
    private readonly IConnectivityService _connectivityService;
    private readonly IServiceProvider _serviceProvider;
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
    private readonly ILoadingService _loadingService;
    private readonly ILogger<GenericDataSyncService> _logger;
    private readonly EntitySyncRegistry _registry;
    /// <summary>
    /// One binary semaphore per entity type name, created on first use by GetSyncLockAsync and
    /// never removed, so there is one entry for each distinct type name that has been bulk synced.
    /// </summary>
    private readonly Dictionary<string, SemaphoreSlim> _syncLocks = new();
    /// <summary>
    /// Guards _syncLocks, since Dictionary is not safe for concurrent writes; a SemaphoreSlim is
    /// used rather than lock so callers can await it.
    /// </summary>
    private readonly SemaphoreSlim _locksDictionaryLock = new(1, 1);

    public GenericDataSyncService(
        IConnectivityService connectivityService,
        IServiceProvider serviceProvider,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        ILoadingService loadingService,
        ILogger<GenericDataSyncService> logger,
        EntitySyncRegistry registry)
    {
        _connectivityService = connectivityService;
        _serviceProvider = serviceProvider;
        _sqliteEntityUpdateService = sqliteEntityUpdateService;
        _loadingService = loadingService;
        _logger = logger;
        _registry = registry;
    }

    /// <inheritdoc/>
    public async Task<SyncResult> SyncEntityAsync<TEntity>(TEntity entity)
        where TEntity : class, ISyncableEntity
    {
        // Captured before the configuration lookup so that even the "no configuration" failure
        // reports a start time and elapsed duration.
        var startedAt = DateTime.UtcNow;
        var stopwatch = Stopwatch.StartNew();

        var config = _registry.GetConfiguration<TEntity>();
        if (config == null)
        {
            var error = $"No sync configuration registered for entity type {typeof(TEntity).Name}";
            _logger.LogError("[GenericSync] {Error}", error);
            // The count is 1 because this path always handles exactly one entity.
            return SyncResult.CreateFailure(typeof(TEntity).Name, 1, error, stopwatch.Elapsed, startedAt);
        }

        try
        {
            _logger.LogInformation("[GenericSync] Starting sync for single {EntityType}", config.EntityType);

            // Check connectivity if required
            if (config.Metadata.RequiresConnectivity)
            {
                // Connectivity is only probed when the type's metadata asks for it; otherwise the
                // upsert is attempted and any network error lands in the catch below.
                var isOnline = await _connectivityService.IsServerOnlineAsync();
                if (!isOnline)
                {
                    _logger.LogWarning("[GenericSync] Server offline, skipping sync for {EntityType}", config.EntityType);
                    return SyncResult.CreateFailure(config.EntityType, 1, "Server is offline", stopwatch.Elapsed, startedAt);
                }
            }

            // Run pre-sync validation if configured
            if (config.CanSyncAsync != null)
            {
                // The delegate receives the service provider so it can resolve whatever it needs;
                // false aborts before any remote call.
                var canSync = await config.CanSyncAsync(_serviceProvider);
                if (!canSync)
                {
                    _logger.LogInformation("[GenericSync] Pre-sync validation failed for {EntityType}, skipping", config.EntityType);
                    return SyncResult.CreateFailure(config.EntityType, 1, "Pre-sync validation failed", stopwatch.Elapsed, startedAt);
                }
            }

            // Perform sync
            var success = false;
            // The single upsert is preferred here and the bulk delegate is the fallback. If
            // neither is configured, success stays false and the entity goes down the failure path
            // with "Remote sync failed".
            if (config.UpsertToRemoteAsync != null)
            {
                success = await config.UpsertToRemoteAsync(entity, _serviceProvider);
            }
            else if (config.BulkUpsertToRemoteAsync != null)
            {
                // Fallback to bulk method with single entity
                success = await config.BulkUpsertToRemoteAsync(new[] { entity }, _serviceProvider);
            }

            if (success)
            {
                // Mark as synced
                entity.SyncRequired = false;
                // Flags are set before UpdateLocalAsync so the locally persisted copy records the
                // completed sync.
                entity.IsSyncToSqlServerSuccess = true;
                
                // Update local storage
                if (config.UpdateLocalAsync != null)
                {
                    // If this throws, the catch below sets IsSyncToSqlServerSuccess back to false
                    // and returns a failure, while SyncRequired stays false.
                    await config.UpdateLocalAsync(entity, _serviceProvider);
                }

                stopwatch.Stop();
                _logger.LogInformation("[GenericSync] Successfully synced {EntityType} in {Duration}ms", 
                    config.EntityType, stopwatch.ElapsedMilliseconds);

                return SyncResult.CreateSuccess(config.EntityType, 1, stopwatch.Elapsed, startedAt);
            }
            else
            {
                stopwatch.Stop();
                entity.IsSyncToSqlServerSuccess = false;
                
                _logger.LogWarning("[GenericSync] Failed to sync {EntityType} to remote server", config.EntityType);

                // Call failure handler if configured
                if (config.OnSyncFailedAsync != null)
                {
                    // No exception exists for a false return, so one is created to give the
                    // failure handler a uniform signature.
                    await config.OnSyncFailedAsync(entity, new Exception("Remote sync returned false"), _serviceProvider);
                }

                return SyncResult.CreateFailure(config.EntityType, 1, "Remote sync failed", stopwatch.Elapsed, startedAt);
            }
        }
        catch (Exception ex)
        {
            stopwatch.Stop();
            entity.IsSyncToSqlServerSuccess = false;
            
            _logger.LogError(ex, "[GenericSync] Exception during sync for {EntityType}: {Message}", 
                config.EntityType, ex.Message);

            // Call failure handler if configured
            if (config.OnSyncFailedAsync != null)
            {
                // An exception thrown by the failure handler itself is not caught and propagates
                // to the caller.
                await config.OnSyncFailedAsync(entity, ex, _serviceProvider);
            }

            return SyncResult.CreateFailure(config.EntityType, 1, ex.Message, stopwatch.Elapsed, startedAt);
        }
    }

    /// <inheritdoc/>
    public async Task<SyncResult> SyncEntitiesBulkAsync<TEntity>(IEnumerable<TEntity> entities)
        where TEntity : class, ISyncableEntity
    {
        // Materialised once so the source is enumerated a single time and Count stays stable
        // across the logging, counting and marking steps.
        var entitiesList = entities.ToList();
        var startedAt = DateTime.UtcNow;
        var stopwatch = Stopwatch.StartNew();

        var config = _registry.GetConfiguration<TEntity>();
        if (config == null)
        {
            var error = $"No sync configuration registered for entity type {typeof(TEntity).Name}";
            _logger.LogError("[GenericSync] {Error}", error);
            return SyncResult.CreateFailure(typeof(TEntity).Name, entitiesList.Count, error, stopwatch.Elapsed, startedAt);
        }

        // An empty list succeeds with a count of 0 before any lock is taken or connectivity
        // checked.
        if (entitiesList.Count == 0)
        {
            _logger.LogInformation("[GenericSync] No entities to sync for {EntityType}", config.EntityType);
            return SyncResult.CreateSuccess(config.EntityType, 0, stopwatch.Elapsed, startedAt);
        }

        // Get or create lock for this entity type
        var syncLock = await GetSyncLockAsync(config.EntityType);
        
        try
        {
            // Every exit after this point, including the early offline and validation returns,
            // passes through the finally that releases the lock.
            await syncLock.WaitAsync();

            _logger.LogInformation("[GenericSync] Starting bulk sync for {Count} {EntityType} entities", 
                entitiesList.Count, config.EntityType);

            // Check connectivity if required
            if (config.Metadata.RequiresConnectivity)
            {
                var isOnline = await _connectivityService.IsServerOnlineAsync();
                if (!isOnline)
                {
                    _logger.LogWarning("[GenericSync] Server offline, skipping bulk sync for {EntityType}", config.EntityType);
                    return SyncResult.CreateFailure(config.EntityType, entitiesList.Count, 
                        "Server is offline", stopwatch.Elapsed, startedAt);
                }
            }

            // Run pre-sync validation if configured
            if (config.CanSyncAsync != null)
            {
                var canSync = await config.CanSyncAsync(_serviceProvider);
                if (!canSync)
                {
                    _logger.LogInformation("[GenericSync] Pre-sync validation failed for {EntityType}, skipping bulk sync", config.EntityType);
                    return SyncResult.CreateFailure(config.EntityType, entitiesList.Count, 
                        "Pre-sync validation failed", stopwatch.Elapsed, startedAt);
                }
            }

            // Perform bulk sync
            var success = false;
            var successCount = 0;
            var failureCount = 0;

            // Unlike the single-entity path, the bulk delegate is preferred here and the
            // per-entity upsert is the fallback.
            if (config.BulkUpsertToRemoteAsync != null)
            {
                try
                {
                    // The bulk result is all-or-nothing: for 5 entities, true gives 5 successes
                    // and 0 failures, and false gives 0 and 5.
                    success = await config.BulkUpsertToRemoteAsync(entitiesList, _serviceProvider);
                    
                    if (success)
                    {
                        successCount = entitiesList.Count;
                        failureCount = 0;
                    }
                    else
                    {
                        successCount = 0;
                        failureCount = entitiesList.Count;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and counted as every entity failing rather than
                    // rethrown, so the method still returns a partial result.
                    _logger.LogError(ex, "[GenericSync] Bulk sync exception for {EntityType}", config.EntityType);
                    successCount = 0;
                    failureCount = entitiesList.Count;
                }
            }
            else if (config.UpsertToRemoteAsync != null)
            {
                // Fallback: sync each entity individually
                foreach (var entity in entitiesList)
                {
                    // Each entity has its own try/catch, so one failing entity does not stop the
                    // rest. Its flags and local update are handled inline here.
                    try
                    {
                        var entitySuccess = await config.UpsertToRemoteAsync(entity, _serviceProvider);
                        if (entitySuccess)
                        {
                            successCount++;
                            entity.SyncRequired = false;
                            entity.IsSyncToSqlServerSuccess = true;
                            
                            // Update individual entity
                            if (config.UpdateLocalAsync != null)
                            {
                                await config.UpdateLocalAsync(entity, _serviceProvider);
                            }
                        }
                        else
                        {
                            failureCount++;
                            entity.IsSyncToSqlServerSuccess = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        failureCount++;
                        entity.IsSyncToSqlServerSuccess = false;
                        _logger.LogError(ex, "[GenericSync] Failed to sync individual {EntityType} entity", config.EntityType);
                    }
                }
                // Success requires every entity to succeed; for example 3 successes and 1 failure
                // give false, and the result is reported as partial with 3 and 1.
                success = failureCount == 0;
            }

            // Mark all synced entities if bulk operation succeeded
            if (success && config.BulkUpsertToRemoteAsync != null)
            {
                // This loop only runs for the bulk delegate path, because the per-entity path
                // already marked and stored each entity as it went. An exception from
                // UpdateLocalAsync here is not caught and leaves the method after the lock is
                // released.
                foreach (var entity in entitiesList)
                {
                    entity.SyncRequired = false;
                    entity.IsSyncToSqlServerSuccess = true;
                    
                    // Update individual entity
                    if (config.UpdateLocalAsync != null)
                    {
                        await config.UpdateLocalAsync(entity, _serviceProvider);
                    }
                }
            }

            stopwatch.Stop();

            if (success)
            {
                _logger.LogInformation("[GenericSync] Successfully bulk synced {Count} {EntityType} entities in {Duration}ms",
                    successCount, config.EntityType, stopwatch.ElapsedMilliseconds);
                return SyncResult.CreateSuccess(config.EntityType, successCount, stopwatch.Elapsed, startedAt);
            }
            else
            {
                _logger.LogWarning("[GenericSync] Bulk sync completed with {SuccessCount} successes, {FailureCount} failures for {EntityType}",
                    successCount, failureCount, config.EntityType);
                // CreatePartial is used for every non-success outcome, including the case where
                // all entities failed.
                return SyncResult.CreatePartial(config.EntityType, successCount, failureCount, 
                    $"{failureCount} entities failed to sync", stopwatch.Elapsed, startedAt);
            }
        }
        finally
        {
            syncLock.Release();
        }
    }

    /// <inheritdoc/>
    public async Task<int> GetPendingSyncCountAsync(string entityType)
    {
        try
        {
            // Only the type name is known here, so the configuration is untyped and its generic
            // delegates are reached by reflection.
            var config = _registry.GetConfiguration(entityType);
            if (config == null)
            {
                _logger.LogWarning("[GenericSync] No configuration found for entity type {EntityType}", entityType);
                return 0;
            }

            // Use reflection to call the GetPendingCountAsync delegate
            var getPendingCountProperty = config.GetType().GetProperty("GetPendingCountAsync");
            var getPendingCountDelegate = getPendingCountProperty?.GetValue(config) as Delegate;
            
            if (getPendingCountDelegate != null)
            {
                // The delegate is invoked with the service provider as its only argument. A
                // different signature makes DynamicInvoke throw, and the catch below turns that
                // into 0.
                var result = getPendingCountDelegate.DynamicInvoke(_serviceProvider) as Task<int>;
                if (result != null)
                {
                    return await result;
                }
            }

            // Fallback: Try GetPendingEntitiesAsync and count
            var getPendingEntitiesProperty = config.GetType().GetProperty("GetPendingEntitiesAsync");
            var getPendingEntitiesDelegate = getPendingEntitiesProperty?.GetValue(config) as Delegate;
            
            if (getPendingEntitiesDelegate != null)
            {
                // The returned object is awaited as a plain Task. Its Result is then read by
                // reflection, because its element type is not known at compile time.
                var task = getPendingEntitiesDelegate.DynamicInvoke(_serviceProvider);
                if (task is Task asyncTask)
                {
                    await asyncTask;
                    var resultProperty = task.GetType().GetProperty("Result");
                    if (resultProperty?.GetValue(task) is IEnumerable enumerable)
                    {
                        // Items are counted one by one through Cast<object>, so the whole pending
                        // set is loaded just to get the count.
                        return enumerable.Cast<object>().Count();
                    }
                }
            }

            // An unknown type, a configuration with neither delegate, and an error all return 0,
            // so 0 does not distinguish "nothing pending" from "could not tell".
            return 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "[GenericSync] Error getting pending count for {EntityType}", entityType);
            return 0;
        }
    }

    /// <inheritdoc/>
    public async Task<SyncResult> SyncPendingEntitiesAsync<TEntity>()
        where TEntity : class, ISyncableEntity
    {
        var startedAt = DateTime.UtcNow;
        var stopwatch = Stopwatch.StartNew();

        var config = _registry.GetConfiguration<TEntity>();
        if (config == null)
        {
            var error = $"No sync configuration registered for entity type {typeof(TEntity).Name}";
            _logger.LogError("[GenericSync] {Error}", error);
            // The count is 0 because the pending entities have not been loaded yet.
            return SyncResult.CreateFailure(typeof(TEntity).Name, 0, error, stopwatch.Elapsed, startedAt);
        }

        try
        {
            // Get pending entities
            if (config.GetPendingEntitiesAsync == null)
            {
                _logger.LogWarning("[GenericSync] GetPendingEntitiesAsync not configured for {EntityType}", config.EntityType);
                return SyncResult.CreateFailure(config.EntityType, 0, "GetPendingEntitiesAsync not configured", stopwatch.Elapsed, startedAt);
            }

            // Materialised so the emptiness check and the bulk call share one list.
            var pendingEntities = (await config.GetPendingEntitiesAsync(_serviceProvider)).ToList();
            
            if (pendingEntities.Count == 0)
            {
                _logger.LogInformation("[GenericSync] No pending entities for {EntityType}", config.EntityType);
                return SyncResult.CreateSuccess(config.EntityType, 0, stopwatch.Elapsed, startedAt);
            }

            // Sync all pending entities
            return await SyncEntitiesBulkAsync(pendingEntities);
        }
        catch (Exception ex)
        {
            // This catch only sees failures from loading pending entities or the lookup itself,
            // because SyncEntitiesBulkAsync reports its own failures as results.
            stopwatch.Stop();
            _logger.LogError(ex, "[GenericSync] Error syncing pending {EntityType} entities", config.EntityType);
            return SyncResult.CreateFailure(config.EntityType, 0, ex.Message, stopwatch.Elapsed, startedAt);
        }
    }

    /// <inheritdoc/>
    public async Task<SyncResult> ProcessAllPendingAsync()
    {
        var startedAt = DateTime.UtcNow;
        var stopwatch = Stopwatch.StartNew();

        _logger.LogInformation("[GenericSync] Starting ProcessAllPendingAsync");

        var allResults = new List<SyncResult>();

        // Get all registered entity types and process them in priority order
        var entityTypes = _registry.GetAllEntityTypes()
            .OrderBy(et => GetPriority(et));

        // The ordering is lazy and evaluated once when the loop starts. Lower Priority runs first,
        // types without metadata sort last at int.MaxValue, and ties keep registry order because
        // OrderBy is stable.
        foreach (var entityType in entityTypes)
        {
            try
            {
                _logger.LogInformation("[GenericSync] Processing pending entities for {EntityType}", entityType);
                
                // Use reflection to call the generic method
                var config = _registry.GetConfiguration(entityType);
                if (config != null)
                {
                    // The method is looked up by name, which is unambiguous because there is only
                    // one public method called SyncPendingEntitiesAsync.
                    var syncMethod = GetType().GetMethod(nameof(SyncPendingEntitiesAsync));
                    if (syncMethod != null)
                    {
                        // The configuration's first generic argument is taken as the entity type.
                        // A non-generic configuration is skipped without adding any result.
                        var entityTypeParam = config.GetType().GetGenericArguments().FirstOrDefault();
                        if (entityTypeParam != null)
                        {
                            var genericMethod = syncMethod.MakeGenericMethod(entityTypeParam);
                            // No arguments are passed because SyncPendingEntitiesAsync takes none.
                            // A type that breaks the method's constraints makes MakeGenericMethod
                            // throw, which the catch below records as a failure.
                            var result = genericMethod.Invoke(this, null) as Task<SyncResult>;
                            
                            if (result != null)
                            {
                                var syncResult = await result;
                                allResults.Add(syncResult);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[GenericSync] Error processing {EntityType}", entityType);
                // The failure carries zero duration, since the per-type stopwatch lives inside the
                // method that never produced a result.
                allResults.Add(SyncResult.CreateFailure(entityType, 0, ex.Message, TimeSpan.Zero, startedAt));
            }
        }

        stopwatch.Stop();

        // For example, results of (5 ok, 0 failed) and (2 ok, 1 failed) give totals of 7 and 1
        // with allSuccess false. With no results, All returns true and both totals are 0.
        var totalSuccess = allResults.Sum(r => r.SuccessCount);
        var totalFailures = allResults.Sum(r => r.FailureCount);
        var allSuccess = allResults.All(r => r.Success);

        _logger.LogInformation("[GenericSync] ProcessAllPendingAsync completed: {SuccessCount} successes, {FailureCount} failures in {Duration}ms",
            totalSuccess, totalFailures, stopwatch.ElapsedMilliseconds);

        // CreatePartial is used even when everything succeeded, with a null message in that case.
        // The message counts the entity types whose result was not a success.
        return SyncResult.CreatePartial("All Entities", totalSuccess, totalFailures,
            allSuccess ? null : $"{totalFailures} entities failed across {allResults.Count(r => !r.Success)} entity types",
            stopwatch.Elapsed, startedAt);
    }

    /// <summary>
    /// Gets or creates a sync lock for a specific entity type
    /// </summary>
    private async Task<SemaphoreSlim> GetSyncLockAsync(string entityType)
    {
        // Check-and-create happens entirely under this semaphore, so two callers for the same type
        // cannot each create a separate lock.
        await _locksDictionaryLock.WaitAsync();
        try
        {
            if (!_syncLocks.ContainsKey(entityType))
            {
                _syncLocks[entityType] = new SemaphoreSlim(1, 1);
            }
            // The same SemaphoreSlim instance is returned on every call for a given type name,
            // which is what serialises bulk syncs of that type.
            return _syncLocks[entityType];
        }
        finally
        {
            _locksDictionaryLock.Release();
        }
    }

    /// <summary>
    /// Gets the sync priority for an entity type
    /// </summary>
    private int GetPriority(string entityType)
    {
        var config = _registry.GetConfiguration(entityType);
        // Metadata is read by reflection because the configuration is untyped here. A missing
        // configuration or metadata yields int.MaxValue, placing that type last.
        return config?.GetType().GetProperty("Metadata")?.GetValue(config) is EntitySyncMetadata metadata
            ? metadata.Priority
            : int.MaxValue;
    }
}
