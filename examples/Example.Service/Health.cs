/*
 * Defines the example service's health endpoints on MediatR: ping and health requests, their
 * handlers, an HTTP controller and a code-first gRPC service, plus a client that finds this same
 * service through discovery. The HTTP controller and the gRPC service both go through the
 * mediator, so one handler serves both transports. The controller receives request instances that
 * the host registers as singletons, while the gRPC service sends a new HealthRequest on each call.
 * HealthHandler runs only the checks tagged for liveness and reports their combined status with
 * the assembly version.
 */
using MediatR;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using CYVITIX.Service.Base.Constants;
using CYVITIX.Service.Base.Controllers;
using CYVITIX.Service.Base.Exceptions;
using CYVITIX.Service.Base.Extensions.HealthChecks;

using CYVITIX.Service.Base.Models.Request;
using CYVITIX.Service.Base.Models.Responses;
using CYVITIX.Service.Base.Services.Context;
using CYVITIX.Service.Base.Services.Discovery;
using CYVITIX.Service.Base.Services.HealthCheck;
using CYVITIX.Service.Base.Services.Server;

namespace Example.Service;

public sealed class PingRequest : IRequest<PingResponse>
{
}

public sealed class HealthRequest : IRequest<HealthCheckResponse>
{
}

public sealed class PingHandler : IRequestHandler<PingRequest, PingResponse>
{
    /// <summary>
    /// Does no work and returns an already completed task, so a ping succeeds whenever the request
    /// reaches this handler.
    /// </summary>
    public Task<PingResponse> Handle(PingRequest request, CancellationToken cancellationToken) => Task.FromResult(new PingResponse());
}

public sealed class HealthHandler(HealthCheckService healthChecks) : IRequestHandler<HealthRequest, HealthCheckResponse>
{
    public async Task<HealthCheckResponse> Handle(HealthRequest request, CancellationToken cancellationToken)
    {
        // The predicate keeps only checks that carry the liveness tag. HealthCheckService reports
        // the worst status among the checks it ran, and Healthy when no check matches.
        var report = await healthChecks.CheckHealthAsync(check => check.Tags.Contains(HealthCheckExtensions.Liveness), cancellationToken);
        // The type is fully qualified because the health checks namespace imported above also
        // defines a HealthCheckResult.
        return new HealthCheckResponse { Data = new CYVITIX.Service.Base.Models.HealthCheckResult { Status = report.Status, Info = ServerUtils.GetAssemblyVersion() } };
    }
}

/// <summary>api/health and api/health/ping.</summary>
public sealed class HealthController(ILogger<HealthController> logger, IMediator mediator, PingRequest ping, HealthRequest health)
    : HealthCheckController(logger, mediator, ping, health);

/// <summary>The code-first gRPC health service; the interceptor has applied the caller's context.</summary>
public sealed class HealthGrpcService(IMediator mediator, IRequestData requestData, ILogger<HealthGrpcService> logger) : IHealthCheckService
{
    public Task<HealthCheckResponse> HealthCheckAsync(HealthCheckRequest request, ProtoBuf.Grpc.CallContext context = default)
    {
        // Logs only whether the caller's token header is present, never its value.
        logger.LogInformation("gRPC health check; caller's token forwarded: {TokenForwarded}",
            !string.IsNullOrEmpty(requestData.GetHeaderValue(Headers.LoginUserToken)));
        // Passes the call's cancellation token, so a cancelled gRPC call also cancels the health
        // checks.
        return mediator.Send(new HealthRequest(), context.CancellationToken);
    }
}

/// <summary>Client of the "example" service, found through discovery.</summary>
public sealed class ExampleServiceClient(IServiceProvider services, IConfiguration configuration)
    : DiscoverableService<IHealthCheckService>(services, configuration)
{
    public override string ServiceName => "example";

    /// <summary>
    /// A null from the base lookup becomes ServiceNotAvailableException, so callers never receive
    /// null.
    /// </summary>
    public override async Task<IHealthCheckService> GetServiceAsync(CancellationToken cancellationToken = default) =>
        await GetServiceAsync(ServiceName, cancellationToken) ?? throw new ServiceNotAvailableException(ServiceName);
}
