/*
 * Relays service update messages from a Redis pub/sub channel to in-process listeners.
 * ConfigureConnectionAsync must run before any update can arrive: it opens a connection pool,
 * subscribes to the discovery channel, and routes each deserialized ServiceUpdate to
 * ServiceUpdateAsync. Listeners may register or unregister at any time, and the list is guarded by
 * a lock.
 */
using CYVITIX.Service.Base.Models.Discovery;
using ServiceRegister;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using StackExchange.Redis.Extensions.Core.Abstractions;
using StackExchange.Redis.Extensions.Core.Configuration;
using StackExchange.Redis.Extensions.Core.Implementations;
using StackExchange.Redis.Extensions.System.Text.Json;

namespace CYVITIX.Service.Base.Services.Discovery;

[SingletonService]
public class DynamicReconfigureService : IDynamicReconfigureService, IDisposable
{
    private readonly List<IServiceUpdateListener> _serviceUpdateListeners;
    private readonly ILogger<DynamicReconfigureService> _logger;
    private readonly RedisChannel _redisChannel;

    private readonly SemaphoreSlim _semaphore;

    private IRedisConnectionPoolManager? connectionPoolManager;
    private IRedisClient? redisClient;
    private IRedisDatabase? redisDatabase;
    /// <summary>
    /// Set only after the subscription succeeds. While it is false, a later
    /// ConfigureConnectionAsync call attempts setup again.
    /// </summary>
    private bool redisSetupCompleted;

    public DynamicReconfigureService(ILogger<DynamicReconfigureService> logger)
    {
        _logger = logger;
        _semaphore = new SemaphoreSlim(1, 1);
        _serviceUpdateListeners = new List<IServiceUpdateListener>();
        _redisChannel = DiscoveryChannelBuilder.GetDiscoveryChannel();
    }

    public async Task ConfigureConnectionAsync(RedisConfiguration redisConfiguration)
    {
        // Checked before and again after taking the semaphore, so concurrent first calls set up
        // only one subscription and later calls return without waiting.
        if (redisSetupCompleted)
            return;

        try
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);

            if (redisSetupCompleted)
                return;

            // Only the connection string, database and pool size come from the argument, and the
            // configuration name is fixed to this class.
            var configuration = new RedisConfiguration
            {
                Name = nameof(DynamicReconfigureService),
                ConnectionString = redisConfiguration.ConnectionString,
                Database = redisConfiguration.Database,
                PoolSize = redisConfiguration.PoolSize
            };

            // A pool left by an earlier failed attempt is released before it is replaced.
            connectionPoolManager?.Dispose();
            connectionPoolManager = new RedisConnectionPoolManager(configuration);
            redisClient = new RedisClient(connectionPoolManager, new SystemTextJsonSerializer(), configuration);
            redisDatabase = redisClient.GetDefaultDatabase();

            // Messages are deserialized with System.Text.Json into ServiceUpdate and then handed
            // to ServiceUpdateAsync.
            await redisDatabase.SubscribeAsync<ServiceUpdate>(
                _redisChannel,
                ServiceUpdateAsync).ConfigureAwait(false);

            redisSetupCompleted = true;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public void RegisterServiceUpdateListeners(IServiceUpdateListener serviceUpdateListener)
    {
        lock (_serviceUpdateListeners)
            _serviceUpdateListeners.Add(serviceUpdateListener);
    }

    public void UnRegisterServiceUpdateListeners(IServiceUpdateListener serviceUpdateListener)
    {
        lock (_serviceUpdateListeners)
            _serviceUpdateListeners.Remove(serviceUpdateListener);
    }

    public async Task ServiceUpdateAsync(ServiceUpdate serviceUpdate)
    {
        // With no listeners registered, the update is dropped without its contents being read.
        if (_serviceUpdateListeners.Count > 0)
        {
            try
            {
                // Listeners are matched on ServiceName with case-sensitive equality and notified
                // concurrently. If any throw, one exception is logged after all have finished. A
                // copy taken under the lock is notified, so listeners may register or leave meanwhile.
                IServiceUpdateListener[] listeners;
                lock (_serviceUpdateListeners)
                    listeners = _serviceUpdateListeners.ToArray();
                await Task.WhenAll(listeners
                    .Where(l => l.ServiceName == serviceUpdate.ServiceName)
                    .Select(l => l.ServiceUpdateAsync(serviceUpdate)))
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Demystify(), "Exception thrown when processing service update");
            }
        }
    }

    public void Dispose()
    {
        // Closes the pooled Redis connections.
        connectionPoolManager?.Dispose();
        _semaphore?.Dispose();
        GC.SuppressFinalize(this);
    }
}
