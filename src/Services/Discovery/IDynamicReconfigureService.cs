/*
 * Contract that combines applying a Redis connection configuration, accepting service updates, and
 * registering and unregistering IServiceUpdateListener instances.
 */
using StackExchange.Redis.Extensions.Core.Configuration;

using CYVITIX.Service.Base.Models.Discovery;

namespace CYVITIX.Service.Base.Services.Discovery;

public interface IDynamicReconfigureService
{
    Task ConfigureConnectionAsync(RedisConfiguration redisConfiguration);

    Task ServiceUpdateAsync(ServiceUpdate serviceUpdate);

    void RegisterServiceUpdateListeners(IServiceUpdateListener serviceUpdateListener);

    void UnRegisterServiceUpdateListeners(IServiceUpdateListener serviceUpdateListener);
}
