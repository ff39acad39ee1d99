/*
 * Runs one scoped task as a hosted background service: it opens a DI scope, resolves TTask from it
 * and awaits that task's ExecuteAsync with the host's stopping token. The scope stays open until
 * the task returns and is then disposed.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CYVITIX.Service.Base.Services.Hosting;

public class ScopedHostedService<TTask> : BackgroundService where TTask : ITask
{
    private readonly ILogger<ScopedHostedService<TTask>> _logger;
    private readonly IServiceProvider _services;

    public ScopedHostedService(
        ILogger<ScopedHostedService<TTask>> logger,
        IServiceProvider services)
    {
        _services = services;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var scope = _services.CreateScope();

        try
        {
            var taskEngine = scope.ServiceProvider.GetRequiredService<TTask>();
            await taskEngine.ExecuteAsync(stoppingToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Every exception ends here, cancellation on shutdown included, so ExecuteAsync
            // completes normally after logging.
            _logger.LogError(ex.Demystify(), $"Error occurred while running the task {GetType().Name}");
        }
    }
}
