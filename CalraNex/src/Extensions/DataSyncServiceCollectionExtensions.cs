using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WelvaDor.Data.Interfaces;
using WelvaDor.Data.Sync;
using CalraNex.Services;
using CalraNex.Services.Sync;

namespace CalraNex.Extensions;

/// <summary>
/// Extension methods for registering entity sync configurations in the DI container.
/// Simplifies the setup of generic multi-entity synchronization.
/// </summary>
public static class DataSyncServiceCollectionExtensions
{
    /// <summary>
    /// Registers a generic data sync service and EntitySyncRegistry.
    /// </summary>
    public static IServiceCollection AddGenericDataSync(
        this IServiceCollection services)
    {
        // The registry starts empty. The startup task from BuildEntitySyncRegistry fills it later.
        services.AddSingleton<EntitySyncRegistry>();
        services.AddSingleton<IGenericDataSyncService, GenericDataSyncService>();
        services.AddSingleton<DataSyncFacade>();

        return services;
    }

    /// <summary>
    /// Registers an entity type with its sync configuration.
    /// </summary>
    public static IServiceCollection RegisterEntitySync<TEntity>(
        this IServiceCollection services,
        Action<EntitySyncConfiguration<TEntity>> configureAction)
        where TEntity : class, ISyncableEntity
    {
        // Fails at registration time rather than when the builder is first resolved.
        if (configureAction == null)
            throw new ArgumentNullException(nameof(configureAction));

        // The factory runs once, when builders are first resolved. Each call adds one more
        // builder, and GetServices returns them all in registration order.
        services.AddSingleton<IEntitySyncConfigurationBuilder>(sp =>
        {
            // Names and metadata are set before configureAction, so the action can overwrite them.
            var config = new EntitySyncConfiguration<TEntity>
            {
                EntityName = typeof(TEntity).Name,
                Metadata = new EntitySyncMetadata
                {
                    EntityName = typeof(TEntity).Name,
                    EntityType = typeof(TEntity)
                }
            };

            configureAction(config);

            return new EntitySyncConfigurationBuilder<TEntity>(config, sp);
        });

        return services;
    }

    /// <summary>
    /// Builds and registers the EntitySyncRegistry with all registered configurations.
    /// </summary>
    public static IServiceCollection BuildEntitySyncRegistry(
        this IServiceCollection services,
        IEnumerable<string>? validateExpectedTypes = null)
    {
        // All work runs inside this factory, on the first resolution of IStartupTask. Until
        // RunStartupTasks resolves it, the registry stays empty. Each call to this method adds
        // another task that registers every builder into the same registry again.
        services.AddSingleton<IStartupTask>(sp =>
        {
            var registry = sp.GetRequiredService<EntitySyncRegistry>();
            var logger = sp.GetRequiredService<ILogger<EntitySyncRegistry>>();

            // Builders are registered before validation and logging, so both see the complete set.
            foreach (var builder in sp.GetServices<IEntitySyncConfigurationBuilder>())
            {
                builder.RegisterWith(registry);
            }

            if (validateExpectedTypes != null)
            {
                registry.ValidateExpectedRegistrations(validateExpectedTypes);
            }

            logger.LogInformation(
                "[DataSyncRegistry] Registered {Count} entity sync configurations",
                registry.Count);

            // Sorting by key keeps the log order the same across runs.
            foreach (var (entityType, friendlyName) in registry.GetRegistrationSummary().OrderBy(x => x.Key))
            {
                logger.LogInformation("  - {EntityType}: {FriendlyName}", entityType, friendlyName);
            }

            return new EntitySyncRegistryStartupTask();
        });

        return services;
    }

    /// <summary>
    /// Runs all registered startup tasks.
    /// </summary>
    public static void RunStartupTasks(this IServiceProvider serviceProvider)
    {
        // Enumerating resolves each singleton, which runs its factory. The empty body is intended.
        // Call this after the provider is built and before any sync uses the registry.
        foreach (var task in serviceProvider.GetServices<IStartupTask>())
        {
            // Startup tasks are executed during first resolution
        }
    }

    /// <summary>
    /// Being private, this service type can only be registered through RegisterEntitySync and
    /// resolved inside this class.
    /// </summary>
    private interface IEntitySyncConfigurationBuilder
    {
        void RegisterWith(EntitySyncRegistry registry);
    }

    private class EntitySyncConfigurationBuilder<TEntity> : IEntitySyncConfigurationBuilder
        where TEntity : class, ISyncableEntity
    {
        private readonly EntitySyncConfiguration<TEntity> _config;
        private readonly IServiceProvider _serviceProvider;

        public EntitySyncConfigurationBuilder(
            EntitySyncConfiguration<TEntity> config,
            IServiceProvider serviceProvider)
        {
            _config = config;
            _serviceProvider = serviceProvider;
        }

        public void RegisterWith(EntitySyncRegistry registry)
        {
            registry.Register(_config);
        }
    }

    /// <summary>
    /// Carries no behaviour. It exists only as the value the startup factory must return.
    /// </summary>
    private class EntitySyncRegistryStartupTask : IStartupTask
    {
        // Marker class for tracking registry registration
    }

    /// <summary>
    /// Private, so RunStartupTasks resolves only tasks added by this class.
    /// </summary>
    private interface IStartupTask { }
}

/// <summary>
/// Extension methods for enhancing EntitySyncConfiguration.
/// </summary>
public static class EntitySyncConfigurationExtensions
{
    /// <summary>
    /// Sets the entity type discriminator and friendly name.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithEntityType<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        string entityType,
        string friendlyName) where TEntity : class, ISyncableEntity
    {
        // Every With* method changes the given config in place and returns that same instance, so
        // calls chain inside configureAction.
        config.EntityType = entityType;
        config.Metadata.FriendlyName = friendlyName;
        return config;
    }

    /// <summary>
    /// Sets the entity sync priority (lower = higher priority).
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithPriority<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        int priority) where TEntity : class, ISyncableEntity
    {
        config.Metadata.Priority = priority;
        return config;
    }

    /// <summary>
    /// Sets the batch size for bulk operations.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithBatchSize<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        int batchSize) where TEntity : class, ISyncableEntity
    {
        config.Metadata.BatchSize = batchSize;
        return config;
    }

    /// <summary>
    /// Sets sync retry and timeout parameters.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithRetryAndTimeout<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        int maxRetries,
        int timeoutSeconds) where TEntity : class, ISyncableEntity
    {
        config.Metadata.MaxRetries = maxRetries;
        config.Metadata.TimeoutSeconds = timeoutSeconds;
        return config;
    }

    /// <summary>
    /// Sets the pending entities provider.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithGetPendingEntities<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        Func<IServiceProvider, Task<IEnumerable<TEntity>>> getPendingAsync) where TEntity : class, ISyncableEntity
    {
        config.GetPendingEntitiesAsync = getPendingAsync;
        return config;
    }

    /// <summary>
    /// Sets the remote upsert handler.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithUpsertToRemote<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        Func<TEntity, IServiceProvider, Task<bool>> upsertAsync) where TEntity : class, ISyncableEntity
    {
        config.UpsertToRemoteAsync = upsertAsync;
        return config;
    }

    /// <summary>
    /// Sets the bulk remote upsert handler for batch syncing.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithBulkUpsertToRemote<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        Func<IEnumerable<TEntity>, IServiceProvider, Task<bool>> bulkUpsertAsync) where TEntity : class, ISyncableEntity
    {
        config.BulkUpsertToRemoteAsync = bulkUpsertAsync;
        return config;
    }

    /// <summary>
    /// Sets the local update handler.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithUpdateLocal<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        Func<TEntity, IServiceProvider, Task> updateLocalAsync) where TEntity : class, ISyncableEntity
    {
        config.UpdateLocalAsync = updateLocalAsync;
        return config;
    }

    /// <summary>
    /// Sets the pending count query.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithGetPendingCount<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        Func<IServiceProvider, Task<int>> getPendingCountAsync) where TEntity : class, ISyncableEntity
    {
        config.GetPendingCountAsync = getPendingCountAsync;
        return config;
    }

    /// <summary>
    /// Sets the availability check.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithCanSync<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        Func<IServiceProvider, Task<bool>> canSyncAsync) where TEntity : class, ISyncableEntity
    {
        config.CanSyncAsync = canSyncAsync;
        return config;
    }

    /// <summary>
    /// Sets the failure handler.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithOnSyncFailed<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        Func<TEntity, Exception, IServiceProvider, Task> onSyncFailedAsync) where TEntity : class, ISyncableEntity
    {
        config.OnSyncFailedAsync = onSyncFailedAsync;
        return config;
    }

    /// <summary>
    /// Adds tags to the entity sync metadata.
    /// </summary>
    public static EntitySyncConfiguration<TEntity> WithTags<TEntity>(
        this EntitySyncConfiguration<TEntity> config,
        params string[] tags) where TEntity : class, ISyncableEntity
    {
        // Tags are appended, so repeated calls add to earlier ones, and duplicates are kept. A
        // null array makes AddRange throw.
        config.Metadata.Tags.AddRange(tags);
        return config;
    }
}
