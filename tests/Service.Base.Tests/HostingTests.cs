/*
 * Verifies that ScopedHostedService<T> resolves its task from a fresh DI scope and runs it on
 * start. A task that throws is logged at Error without stopping the application. Two hosted
 * services share one host. RecordingTask hands its Scoped instance back through a
 * TaskCompletionSource, and FailingTask's exception is captured by RecordingLogger.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using CYVITIX.Service.Base.Services.Hosting;

namespace CYVITIX.Service.Base.Tests;

public class HostingTests
{
    public sealed class Scoped
    {
    }

    /// <summary>
    /// Returns the Scoped instance it was built with, so the test can compare it with one from
    /// another scope.
    /// </summary>
    public sealed class RecordingTask(Scoped scoped, TaskCompletionSource<Scoped> ran) : ITask
    {
        public Task ExecuteAsync(CancellationToken cancellationToken = default)
        {
            ran.SetResult(scoped);
            return Task.CompletedTask;
        }
    }

    public sealed class FailingTask : ITask
    {
        public Task ExecuteAsync(CancellationToken cancellationToken = default) => throw new InvalidOperationException("boom");
    }

    private sealed class RecordingLogger<T> : ILogger<T>
    {
        /// <summary>
        /// TrySetResult keeps only the first log entry and ignores any later ones.
        /// </summary>
        public TaskCompletionSource<(LogLevel, Exception?)> Logged { get; } = new();

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            Logged.TrySetResult((logLevel, exception));
    }

    [Fact]
    public async Task ScopedHostedService_runs_the_task_in_its_own_scope_and_logs_failures()
    {
        var ran = new TaskCompletionSource<Scoped>();
        var logger = new RecordingLogger<ScopedHostedService<FailingTask>>();
        using var host = new HostBuilder().ConfigureServices(services => services
                .AddScoped<Scoped>()
                .AddSingleton(ran)
                .AddScoped<RecordingTask>()
                .AddScoped<FailingTask>()
                .AddSingleton<ILogger<ScopedHostedService<FailingTask>>>(logger)
                .AddHostedService<ScopedHostedService<RecordingTask>>()
                .AddHostedService<ScopedHostedService<FailingTask>>())
            .Build();
        await host.StartAsync();

        // Bounded to 10 seconds, so a task that never runs fails the test instead of hanging it.
        var scoped = await ran.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // A new scope yields a different Scoped instance than the one the task received.
        using (var scope = host.Services.CreateScope())
            Assert.NotSame(scoped, scope.ServiceProvider.GetRequiredService<Scoped>());

        var (level, exception) = await logger.Logged.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(LogLevel.Error, level);
        Assert.Equal("boom", exception!.Message);
        // The failing task must not have triggered application shutdown.
        Assert.False(host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.IsCancellationRequested);
        await host.StopAsync();
    }
}
