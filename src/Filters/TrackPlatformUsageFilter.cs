/*
 * Times each MVC action and passes a usage record to the recorder, but only for completed,
 * successful requests where a user and a tenant can be found. PlatformUsageRequestContext looks up
 * identity in a fixed order: scoped request data first, then token claims, then request headers.
 * The filter records nothing when the recorder is disabled, the action was cancelled, an exception
 * went unhandled, the status is outside 2xx, or the user or tenant is missing.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using CYVITIX.Service.Base.Models;
using CYVITIX.Service.Base.Services.Context;
using CYVITIX.Service.Base.Services.PlatformUsage;

namespace CYVITIX.Service.Base.Filters;

internal static class PlatformUsageRequestContext
{
    public static bool TryResolve(
        HttpContext httpContext,
        IRequestData? requestData,
        out string userId,
        out string tenantCode,
        out string? correlationToken,
        out string? clientId)
    {
        // The ?? chain falls through only on null. A whitespace-only value from request data
        // therefore stops the lookup and later fails the check below. The empty-string fallback
        // keeps the out value non-null.
        userId = requestData?.LoginUserId
            ?? SpaceGateTokenClaimReader.GetUamUserId(httpContext.User)
            ?? ReadHeader(httpContext, "X-Login-UserId")
            ?? string.Empty;

        tenantCode = requestData?.TenantCode
            ?? SpaceGateTokenClaimReader.GetTenantCode(httpContext.User)
            ?? ReadHeader(httpContext, "X-Tenant-Code")
            ?? string.Empty;

        // The correlation token has no claim source; only request data or the header can supply
        // it.
        correlationToken = requestData?.CorrelationToken ?? ReadHeader(httpContext, "X-Correlation-Token");

        clientId = requestData?.ClientId
            ?? SpaceGateTokenClaimReader.GetClientId(httpContext.User)
            ?? ReadHeader(httpContext, "X-Client-Id");

        // Only the user and the tenant are required; the correlation token and client id may stay
        // null.
        return !string.IsNullOrWhiteSpace(userId) && !string.IsNullOrWhiteSpace(tenantCode);
    }

    private static string? ReadHeader(HttpContext httpContext, string headerName)
    {
        // Only the first value of a repeated header is read.
        return httpContext.Request.Headers.TryGetValue(headerName, out var value)
            ? value.FirstOrDefault()
            : null;
    }
}

public sealed class TrackPlatformUsageFilter : IAsyncActionFilter
{
    private readonly string _actionKey;
    private readonly string? _resourceIdRouteKey;
    private readonly IPlatformUsageRecorder _recorder;
    private readonly IRequestData? _requestData;

    public TrackPlatformUsageFilter(
        string actionKey,
        string? resourceIdRouteKey,
        IPlatformUsageRecorder recorder,
        IRequestData? requestData = null)
    {
        _actionKey = actionKey;
        _resourceIdRouteKey = resourceIdRouteKey;
        _recorder = recorder;
        _requestData = requestData;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // When disabled, the action runs without timing and nothing is recorded.
        if (!_recorder.IsEnabled)
        {
            await next().ConfigureAwait(false);
            return;
        }

        // The timing covers the action and the filters after this one, but not the writing of the
        // result.
        var stopwatch = Stopwatch.StartNew();
        var executed = await next().ConfigureAwait(false);
        stopwatch.Stop();

        // A cancelled pipeline or an unhandled exception records nothing; a handled exception
        // falls through to the status check.
        if (executed.Canceled || (executed.Exception is not null && !executed.ExceptionHandled))
        {
            return;
        }

        // The action's result has not been written yet, so its own status code counts; the response's
        // status stands in when the result carries none.
        var statusCode = (executed.Result as IStatusCodeActionResult)?.StatusCode ?? executed.HttpContext.Response.StatusCode;
        // For example, 200 and 204 are recorded, while 302, 400 and 500 return here.
        if (statusCode is < 200 or >= 300)
        {
            return;
        }

        if (!PlatformUsageRequestContext.TryResolve(
                executed.HttpContext,
                _requestData,
                out var userId,
                out var tenantCode,
                out var correlationToken,
                out var clientId))
        {
            return;
        }

        string? resourceId = null;
        // A missing route key, or no key configured, leaves ResourceId null.
        if (!string.IsNullOrWhiteSpace(_resourceIdRouteKey)
            && executed.RouteData.Values.TryGetValue(_resourceIdRouteKey, out var routeValue))
        {
            resourceId = routeValue?.ToString();
        }

        var httpContext = executed.HttpContext;
        // RouteTemplate receives the concrete request path, such as /orders/42, not a route
        // template.
        _recorder.TryRecord(new PlatformUsageRecord
        {
            ActionKey = _actionKey,
            RouteTemplate = httpContext.Request.Path.Value ?? string.Empty,
            ResourceId = resourceId,
            StatusCode = statusCode,
            DurationMs = stopwatch.ElapsedMilliseconds,
            UserId = userId,
            TenantCode = tenantCode,
            CorrelationToken = correlationToken,
            ClientId = clientId,
            UserAgent = httpContext.Request.Headers.UserAgent.FirstOrDefault(),
            ClientIp = httpContext.Connection.RemoteIpAddress?.ToString()
        });
    }
}
