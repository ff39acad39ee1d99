/*
 * Tracks the host's lifecycle by registering callbacks on IHostApplicationLifetime that write each
 * transition into a shared ServiceStatus, which StartupHealthCheck reads. StartAsync must run
 * before any transition is recorded; until then State keeps its default enum value.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Hosting;

namespace CYVITIX.Service.Base.Extensions.HealthChecks;

[ExcludeFromCodeCoverage]
public class HostApplicationLifetimeEventsHostedService : IHostedService
{
    private readonly IHostApplicationLifetime _lifetime;
    /// <summary>
    /// The callbacks change this object in place, so every reader holding it sees each update.
    /// </summary>
    public ServiceStatus ServiceStatus { get; private set; } = new();

    public HostApplicationLifetimeEventsHostedService(IHostApplicationLifetime lifetime)
    {
        _lifetime = lifetime;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _lifetime.ApplicationStarted.Register(() =>
        {
            ServiceStatus.State = ServiceState.Started;
        });

        _lifetime.ApplicationStopping.Register(() =>
        {
            ServiceStatus.State = ServiceState.Shutdown;
        });

        _lifetime.ApplicationStopped.Register(() =>
        {
            ServiceStatus.State = ServiceState.Stopped;
        });

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
