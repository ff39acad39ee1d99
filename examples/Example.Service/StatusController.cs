/*
 * Serves GET api/v1/status, which resolves this service's own gRPC health service through
 * discovery, calls it with the caller's context and token, and formats the gRPC reply as an HTTP
 * result. The action is tagged for platform usage tracking. The recorder below writes each usage
 * record to the log instead of storing it.
 */
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using CYVITIX.Service.Base.Constants;
using CYVITIX.Service.Base.Controllers;
using CYVITIX.Service.Base.Decorators;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Models.Request;
using CYVITIX.Service.Base.Services.Context;
using CYVITIX.Service.Base.Services.PlatformUsage;

namespace Example.Service;

/// <summary>api/v1/status: calls the example's own gRPC health service through discovery.</summary>
[ApiVersion("1.0")]
public sealed class StatusController(ILogger<StatusController> logger, IRequestData requestData, ExampleServiceClient client)
    : ApiController(logger)
{
    [HttpGet]
    [TrackPlatformUsage(PlatformActionKeys.ViewAnalytics)]
    public async Task<ActionResult> GetAsync(CancellationToken cancellationToken)
    {
        // Throws ServiceNotAvailableException when discovery finds no endpoint.
        var service = await client.GetServiceAsync(cancellationToken);
        // With copyToken set, the caller's Authorization value goes out as the X-User-Token
        // header, after the request's identity is checked for consistency.
        var response = await service.HealthCheckAsync(new HealthCheckRequest(), ConfigureCallContext(requestData, copyToken: true, cancellationToken));
        // A reply with Error set becomes that error's status. Otherwise the reply is wrapped and
        // returned with 200.
        return FormatResponse(response);
    }
}

/// <summary>Writes each platform usage record to the log.</summary>
public sealed class LoggingPlatformUsageRecorder(ILogger<LoggingPlatformUsageRecorder> logger) : IPlatformUsageRecorder
{
    /// <summary>
    /// Always reports enabled, so every record is passed to TryRecord.
    /// </summary>
    public bool IsEnabled => true;

    public void TryRecord(PlatformUsageRecord record) =>
        logger.LogInformation("Platform usage {ActionKey} {RouteTemplate} {StatusCode} in {DurationMs} ms by {UserId} of {TenantCode}",
            record.ActionKey, record.RouteTemplate, record.StatusCode, record.DurationMs, record.UserId, record.TenantCode);
}
