/*
 * Builds the global Serilog logger. Enrichers add request context, client IP, user agent,
 * exception details and GCP severity. Filters drop request logs for health, metrics and swagger
 * paths plus two noisy ASP.NET Core sources. A console sink is added only when configuration does
 * not define one. Settings from configuration are applied after the parts built in code, and fixed
 * minimum-level overrides come last.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;
using Serilog.Exceptions;
using Serilog.Filters;

namespace CYVITIX.Service.Base.Extensions.Logging;

/// <summary>
/// Service registration extensions
/// </summary>
public static class LoggingExtensions
{
    public const string DefaultDevelopmentOutputTemplate =
        "[{Timestamp:yyyy-MM-dd HH:mm:ss} {Level:u3}]-[{SourceContext}] :: {RequestContext}{Message:lj}{NewLine}{Exception}";

    /// <summary>
    /// Caps how many nested levels of exception details are destructured into log properties.
    /// </summary>
    private const int MaxExceptionDestructuringDepth = 5;

    public static void ConfigureLogging(
        this IServiceCollection services,
        IConfiguration configuration,
        IHostEnvironment hostEnvironment)
    {
        // The path filter uses StartsWith, so a path such as /readiness/x is dropped too;
        // /healthinfo is not in the list and is still logged.
        var loggerConfiguration = new LoggerConfiguration()
            .Enrich.FromLogContext()
            .Enrich.With(new RequestContextEnricher())
            .Enrich.WithClientIp()
            .Enrich.WithRequestHeader("User-Agent")
            .Enrich.WithExceptionDetails(new DestructuringOptionsBuilder()
                .WithDefaultDestructurers()
                .WithDestructurers(new[] { new DbUpdateExceptionDestructurer() })
                .WithDestructuringDepth(MaxExceptionDestructuringDepth))
            .Enrich.With(new GcpSeverityEnricher())
            .Filter.ByExcluding(
                Matching.WithProperty<string>(
                    "RequestPath",
                    path => path.StartsWith("/liveness") || path.StartsWith("/readiness") || path.StartsWith("/startup") || path.StartsWith("/api/healthcheck/ping") || path.StartsWith("/metrics") || path.StartsWith("/swagger")))
            .Filter.ByExcluding(Matching.FromSource("Microsoft.AspNetCore.Hosting.Diagnostics"))
            .Filter.ByExcluding(Matching.FromSource("Microsoft.AspNetCore.Routing.EndpointMiddleware"));

        var writeToSection = configuration.GetSection("Serilog:WriteTo");
        // True only when a Serilog:WriteTo entry is named Console in any casing; that configured
        // sink is then used instead of the default one below, so console output is not written
        // twice.
        var hasConfiguredConsoleSink =
            writeToSection.Exists() &&
            writeToSection
                .GetChildren()
                .Any(w => w.GetValue<string>("Name")?.Equals("Console", StringComparison.OrdinalIgnoreCase) == true);

        var isDevelopment = hostEnvironment.EnvironmentName.Equals(
            Environments.Development,
            StringComparison.OrdinalIgnoreCase);

        if (!hasConfiguredConsoleSink)
        {
            if (isDevelopment)
            {
                loggerConfiguration.WriteTo.Console(
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    outputTemplate: DefaultDevelopmentOutputTemplate);
            }
            else
            {
                // Outside Development, events are rendered as compact JSON so that the severity
                // property appears as a field.
                loggerConfiguration.WriteTo.Console(
                    new Serilog.Formatting.Compact.RenderedCompactJsonFormatter(),
                    restrictedToMinimumLevel: LogEventLevel.Verbose);
            }
        }

        // ReadFrom.Configuration adds the configured sinks and levels, and the overrides set after
        // it replace any configured override for those same sources.
        Log.Logger = loggerConfiguration
            .ReadFrom.Configuration(configuration)
            .MinimumLevel.Override("Microsoft.EntityFrameworkCore.Database.Command", LogEventLevel.Error)
            .MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning)
            .MinimumLevel.Override("System.Net.Http", LogEventLevel.Warning)
            .CreateLogger();
    }
}
