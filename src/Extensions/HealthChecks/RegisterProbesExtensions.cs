/*
 * Maps five health-check HTTP endpoints, each running only the checks whose tag matches, and
 * supplies custom response writers for three of them. Readiness returns plain Healthy or Unhealthy
 * text, healthinfo returns JSON with the report status and assembly version, and ping always
 * writes pong; liveness and startup use the default writer.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Services.Server;

namespace CYVITIX.Service.Base.Extensions.HealthChecks;

[ExcludeFromCodeCoverage]
public static class RegisterProbesExtensions
{
    public static void RegisterHealthCheckProbes(this IApplicationBuilder app)
    {
        // Runs only checks tagged Readiness, such as PostgreSQL and Redis; the HTTP status code
        // still comes from the middleware's default status mapping.
        app.UseHealthChecks("/readiness", new HealthCheckOptions
        {
            Predicate = check => check.Tags.Contains("Readiness"),
            ResponseWriter = WritePlainStatusResponse
        });

        app.UseHealthChecks("/liveness", new HealthCheckOptions
        {
            Predicate = check => check.Tags.Contains("Liveness")
        });

        app.UseHealthChecks("/startup", new HealthCheckOptions
        {
            Predicate = check => check.Tags.Contains("Startup")
        });

        // Runs the same Liveness checks as /liveness but answers with a JSON body that carries
        // version information.
        app.UseHealthChecks("/healthinfo", new HealthCheckOptions
        {
            Predicate = check => check.Tags.Contains("Liveness"),
            ResponseWriter = WriteLivenessResponseWithVersion
        });

        // Simple ping endpoint - returns "pong" with Access-Control-Allow-Origin header
        // Used for connectivity testing
        app.UseHealthChecks("/api/healthcheck/ping", new HealthCheckOptions
        {
            Predicate = check => check.Tags.Contains("Liveness"),
            ResponseWriter = WritePingResponse
        });
    }

    private static async Task WritePlainStatusResponse(HttpContext context, HealthReport report)
    {
        context.Response.ContentType = "text/plain";
        context.Response.Headers["Access-Control-Allow-Origin"] = "*";
        // Degraded is not Healthy, so a degraded report is written as Unhealthy in the body.
        var status = report.Status == HealthStatus.Healthy ? "Healthy" : "Unhealthy";
        await context.Response.WriteAsync(status).ConfigureAwait(false);
    }

    private static async Task WriteLivenessResponseWithVersion(HttpContext context, HealthReport report)
    {
        var response = new Models.HealthCheckResult
        {
            Status = report.Status,
            Info = ServerUtils.GetAssemblyVersion()
        };

        context.Response.ContentType = "application/json";
        // Serialized with default JsonSerializer options, so property names keep their C# casing.
        await context.Response.WriteAsync(JsonSerializer.Serialize(response)).ConfigureAwait(false);
    }

    private static async Task WritePingResponse(HttpContext context, HealthReport report)
    {
        context.Response.ContentType = "text/plain";
        context.Response.Headers["Access-Control-Allow-Origin"] = "*";
        // The body ignores the report, but the status code still reflects the Liveness checks.
        await context.Response.WriteAsync("pong").ConfigureAwait(false);
    }
}
