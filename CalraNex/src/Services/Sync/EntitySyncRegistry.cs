/*
 * Keeps one sync configuration per entity, indexed both by CLR type and by the configuration's
 * EntityType string, in thread-safe concurrent dictionaries. Register validates a configuration
 * and then writes it into both maps, overwriting any earlier entry with a warning. The typed
 * lookups cast the stored object back to EntitySyncConfiguration<TEntity>, while the string
 * lookups return it as object. Diagnostics read a Metadata property by reflection, because the
 * stored values have different generic types.
 */
using WelvaDor.Data.Interfaces;
using WelvaDor.Data.Sync;
using Microsoft.Extensions.Logging;

namespace CalraNex.Services.Sync;

/// <summary>
/// Registry that manages entity sync configurations and provides lookup capabilities
/// </summary>
public class EntitySyncRegistry
{
    private readonly ILogger<EntitySyncRegistry> _logger;
    /// <summary>
    /// Values are stored as object because configurations for different TEntity types share one
    /// dictionary; Register only stores EntitySyncConfiguration&lt;TEntity&gt; under
    /// typeof(TEntity).
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<Type, object> _configurationsByType = new();
    /// <summary>
    /// Keyed with the default ordinal, case-sensitive string comparer, so "Order" and "order" are
    /// different keys. If a type is re-registered with a new EntityType string, the old string
    /// stays here, so this map can hold more entries than Count reports.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, object> _configurationsByEntityType = new();

    public EntitySyncRegistry(ILogger<EntitySyncRegistry> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Register a sync configuration for an entity type
    /// </summary>
    public void Register<TEntity>(EntitySyncConfiguration<TEntity> configuration) 
        where TEntity : class, ISyncableEntity
    {
        // A null configuration is rejected before validation, so nothing is logged or stored.
        if (configuration == null)
            throw new ArgumentNullException(nameof(configuration));

        // Validate configuration first
        try
        {
            // Only InvalidOperationException is logged here and rethrown with its stack intact;
            // any other exception from Validate propagates unlogged. Either way, nothing is
            // stored.
            configuration.Validate();
        }
        catch (InvalidOperationException ex)
        {
            _logger.LogError(ex, "[EntitySyncRegistry] Validation failed for {EntityType}", typeof(TEntity).Name);
            throw;
        }

        var entityType = typeof(TEntity);
        var entityTypeString = configuration.EntityType;

        if (_configurationsByType.ContainsKey(entityType))
        {
            _logger.LogWarning("[EntitySyncRegistry] Overwriting existing configuration for {EntityType}", entityType.Name);
        }

        if (_configurationsByEntityType.ContainsKey(entityTypeString))
        {
            _logger.LogWarning("[EntitySyncRegistry] Overwriting existing configuration for entity type string '{EntityTypeString}'", entityTypeString);
        }

        _configurationsByType[entityType] = configuration;
        _configurationsByEntityType[entityTypeString] = configuration;

        _logger.LogInformation("[EntitySyncRegistry] Registered sync configuration for {EntityType} ('{EntityTypeString}')", 
            entityType.Name, entityTypeString);
    }

    /// <summary>
    /// Get sync configuration by entity type
    /// </summary>
    public EntitySyncConfiguration<TEntity>? GetConfiguration<TEntity>() 
        where TEntity : class, ISyncableEntity
    {
        var entityType = typeof(TEntity);
        
        if (_configurationsByType.TryGetValue(entityType, out var configObj))
        {
            // The cast succeeds for entries written by Register, because the key is
            // typeof(TEntity) and the value is EntitySyncConfiguration<TEntity>.
            return configObj as EntitySyncConfiguration<TEntity>;
        }

        _logger.LogWarning("[EntitySyncRegistry] No configuration found for {EntityType}", entityType.Name);
        return null;
    }

    /// <summary>
    /// Get sync configuration by entity type string
    /// </summary>
    public object? GetConfiguration(string entityType)
    {
        // A null, empty or whitespace key returns null without a warning, unlike an unknown key,
        // which is logged.
        if (string.IsNullOrWhiteSpace(entityType))
            return null;

        if (_configurationsByEntityType.TryGetValue(entityType, out var configuration))
        {
            return configuration;
        }

        _logger.LogWarning("[EntitySyncRegistry] No configuration found for entity type string '{EntityType}'", entityType);
        return null;
    }

    /// <summary>
    /// Check if an entity type is registered
    /// </summary>
    public bool IsRegistered<TEntity>() 
        where TEntity : class, ISyncableEntity
    {
        return _configurationsByType.ContainsKey(typeof(TEntity));
    }

    /// <summary>
    /// Check if an entity type string is registered
    /// </summary>
    public bool IsRegistered(string entityType)
    {
        if (string.IsNullOrWhiteSpace(entityType))
            return false;

        return _configurationsByEntityType.ContainsKey(entityType);
    }

    /// <summary>
    /// Get all registered entity type strings
    /// </summary>
    public IEnumerable<string> GetAllEntityTypes()
    {
        // Returns a snapshot list, so callers can enumerate it while registrations or Clear run
        // concurrently.
        return _configurationsByEntityType.Keys.ToList();
    }

    /// <summary>
    /// Get all registered entity types (CLR types)
    /// </summary>
    public IEnumerable<Type> GetAllEntityClrTypes()
    {
        return _configurationsByType.Keys.ToList();
    }

    /// <summary>
    /// Get count of registered configurations
    /// </summary>
    public int Count => _configurationsByType.Count;

    /// <summary>
    /// Clear all configurations (useful for testing)
    /// </summary>
    public void Clear()
    {
        _logger.LogWarning("[EntitySyncRegistry] Clearing all registered configurations");
        // Both maps are emptied, so typed and string lookups all miss afterwards and Count becomes
        // 0.
        _configurationsByType.Clear();
        _configurationsByEntityType.Clear();
    }

    /// <summary>
    /// Validate that all expected entity types are registered
    /// </summary>
    public void ValidateExpectedRegistrations(IEnumerable<string> expectedEntityTypes)
    {
        // The input is enumerated once. Duplicates are kept, so they add to the logged count, and
        // an empty list always passes. For example, expecting ["A","B"] with only "A" registered
        // throws "Missing configurations for: B".
        var expectedList = expectedEntityTypes.ToList();
        var missingTypes = expectedList.Where(et => !IsRegistered(et)).ToList();

        if (missingTypes.Any())
        {
            var errorMessage = $"Entity sync registry is incomplete. Missing configurations for: {string.Join(", ", missingTypes)}";
            _logger.LogError("[EntitySyncRegistry] {ErrorMessage}", errorMessage);
            throw new InvalidOperationException(errorMessage);
        }

        _logger.LogInformation("[EntitySyncRegistry] Validation passed: All {Count} expected entity types are registered", expectedList.Count);
    }

    /// <summary>
    /// Get registration summary for diagnostics
    /// </summary>
    public Dictionary<string, string> GetRegistrationSummary()
    {
        var summary = new Dictionary<string, string>();
        
        foreach (var kvp in _configurationsByEntityType)
        {
            var configObj = kvp.Value;
            // Reflection is needed because the values are typed as object. If the Metadata
            // property is missing, or its value is not EntitySyncMetadata, the entry gets
            // "Unknown" instead of a friendly name.
            var metadataProperty = configObj.GetType().GetProperty("Metadata");
            var metadata = metadataProperty?.GetValue(configObj) as EntitySyncMetadata;
            
            if (metadata != null)
            {
                summary[kvp.Key] = metadata.FriendlyName;
            }
            else
            {
                summary[kvp.Key] = "Unknown";
            }
        }

        return summary;
    }
}
