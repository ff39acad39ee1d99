/*
 * Resolves a service asynchronously and, as an IServiceUpdateListener, also receives service
 * updates.
 */
namespace CYVITIX.Service.Base.Services.Discovery;
public interface IDiscoverableService<TService> : IServiceUpdateListener where TService : class
{
    Task<TService> GetServiceAsync(CancellationToken cancellationToken = default);
}
