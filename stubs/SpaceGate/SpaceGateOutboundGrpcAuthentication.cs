// Stand-in for the SpaceGate sign-in service, which can't be had here. Instead of signing in, the
// provider hands out the bearer token set in configuration (SpaceGate:OutboundGrpcToken).
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CYVITIX.Service.Base.Services.Discovery.Authentication;

namespace SpaceGate;

public static class SpaceGateOutboundGrpcAuthentication
{
    public static IServiceCollection AddSpaceGateOutboundGrpcAuthentication(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IOutboundGrpcTokenProvider>(new ConfiguredTokenProvider(configuration["SpaceGate:OutboundGrpcToken"]));
        return services;
    }

    private sealed class ConfiguredTokenProvider(string? token) : IOutboundGrpcTokenProvider
    {
        public Task<string> GetBearerTokenAsync(CancellationToken cancellationToken = default) =>
            string.IsNullOrWhiteSpace(token)
                ? throw new InvalidOperationException("SpaceGate:OutboundGrpcToken is not configured.")
                : Task.FromResult(token);
    }
}
