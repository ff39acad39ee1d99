/*
 * Registers health checks on the service collection and tags each one Liveness, Readiness or
 * Startup, so the probe endpoints can select them by tag.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace CYVITIX.Service.Base.Extensions.HealthChecks;

public static class HealthCheckExtensions
{
    /// <summary>
    /// The probe endpoints filter on these same strings written as literals, so renaming a value
    /// here breaks that match.
    /// </summary>
    public const string Liveness = "Liveness";
    public const string Readiness = "Readiness";
    public const string Startup = "Startup";

    public static void AddSelfCheck(this IServiceCollection services)
    {
        // Always-healthy check tagged Liveness: it only proves that the process can answer a
        // request.
        services.AddHealthChecks()
            .AddCheck("Self", () => HealthCheckResult.Healthy(), new[] { Liveness });
    }

    public static void AddStartupHealthChecks(this IServiceCollection services)
    {
        // One instance serves as the hosted service that follows the lifetime events and as the
        // StartupHealthCheck's source, so both see the same ServiceStatus.
        services.TryAddSingleton<HostApplicationLifetimeEventsHostedService>();
        services.AddHostedService(provider => provider.GetRequiredService<HostApplicationLifetimeEventsHostedService>());
        // Reports Unhealthy until the lifetime service has seen ApplicationStarted;
        // StartupHealthCheck receives that singleton from DI.
        services.AddHealthChecks()
            .AddCheck<StartupHealthCheck>("Startup Check", HealthStatus.Unhealthy, new[] { Startup });
    }

    public static void AddPostgreSqlHealthChecks(
        this IServiceCollection services,
        string connectionString,
        string contextName)
    {
        // Readiness check named per context so that several databases appear separately; a failure
        // makes the readiness report Unhealthy.
        services.AddHealthChecks()
            .AddNpgSql(
                connectionString: connectionString,
                name: $"PostgreSQL - {contextName}",
                failureStatus: HealthStatus.Unhealthy,
                tags: new[] { Readiness }
            );
    }

    public static void AddRedisHealthChecks(this IServiceCollection services, string redisConnectionString)
    {
        services.AddHealthChecks()
            .AddRedis(
                redisConnectionString: redisConnectionString,
                name: "Redis",
                failureStatus: HealthStatus.Unhealthy,
                tags: new[] { Readiness }
            );
    }
}
