using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Discovery;

namespace CYVITIX.Service.Base.Services.Discovery
{
    /// <summary>
    /// The interface to the service registry.
    /// </summary>
    public interface IServiceRegistry
    {
        /// <summary>
        /// Performs the health check.
        /// </summary>
        Task<HealthCheckResult> HealthCheckAsync(string serviceName, string healthCheckPath = null);

        /// <summary>
        /// Registers a service.
        /// </summary>
        /// <param name="serviceContract">The service contract.</param>
        Task RegisterServiceAsync(IServiceContract serviceContract);

        /// <summary>
        /// Unregisters a service.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        Task UnregisterServiceAsync(string serviceName);

        /// <summary>
        /// Attempts to get the service contract.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <returns></returns>
        Task<IServiceContract> TryGetServiceContractAsync(string serviceName);

        /// <summary>
        /// List all available services.
        /// </summary>
        Task<IServiceContract[]> ListAvailableServicesAsync();
    }
}
