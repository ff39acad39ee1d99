/*
 * Answers the startup probe from the lifecycle state recorded by
 * HostApplicationLifetimeEventsHostedService, which must be the same registered singleton.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace CYVITIX.Service.Base.Extensions.HealthChecks;

[ExcludeFromCodeCoverage]
public class StartupHealthCheck : IHealthCheck
{
    private readonly HostApplicationLifetimeEventsHostedService _lifetimeService;

    public StartupHealthCheck(HostApplicationLifetimeEventsHostedService lifetimeService)
    {
        _lifetimeService = lifetimeService;
    }

    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = new())
    {
        var state = _lifetimeService.ServiceStatus.State;

        // Any state other than Started fails, including Shutdown and Stopped, so the probe turns
        // Unhealthy again once the host begins stopping.
        if (state != ServiceState.Started)
            return Task.FromResult(HealthCheckResult.Unhealthy($"Service not yet started. Current state: {state}"));

        return Task.FromResult(HealthCheckResult.Healthy("Service started."));
    }
}
