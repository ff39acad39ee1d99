/*
 * Binds the "ServiceDiscovery" section and registers the endpoint resolver as a singleton.
 * AddSingleton is not a TryAdd, so calling this twice adds a second registration and
 * single-service resolution returns the last one.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CYVITIX.Service.Base.Models.Discovery;
using CYVITIX.Service.Base.Services.Discovery;

namespace CYVITIX.Service.Base.Extensions;

public static class ServiceDiscoveryExtensions
{
    public static IServiceCollection AddServiceEndpointDiscovery(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<ServiceDiscoveryOptions>(
            configuration.GetSection("ServiceDiscovery"));

        services.AddSingleton<IServiceEndpointResolver, ServiceEndpointResolver>();
        return services;
    }
}
