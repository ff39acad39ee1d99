using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;
using CYVITIX.Service.Base.Services.Context;

namespace CYVITIX.Service.Base.Extensions.Logging;

/// <summary>
/// Serilog enricher that copies the current request's context (populated by the request-data
/// middleware via IRequestData) onto every log event as structured properties and a combined
/// "RequestContext" display prefix for console output.
///
/// Uses the static IHttpContextAccessor set by UseRequestLogContext.
/// </summary>
public sealed class RequestContextEnricher : ILogEventEnricher
{
    /// <summary>
    /// This is static because the enricher is built with new in ConfigureLogging, outside DI. Until
    /// UseRequestLogContext sets it, every event passes through unchanged.
    /// </summary>
    private static IHttpContextAccessor? _httpContextAccessor;

    internal static void Configure(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // This is null for events logged outside a request, such as startup or background work.
        var httpContext = _httpContextAccessor?.HttpContext;
        if (httpContext == null)
        {
            return;
        }

        // GetService returns null when IRequestData isn't registered, and then no request
        // properties are added.
        var requestData = httpContext.RequestServices.GetService<IRequestData>();
        if (requestData == null)
        {
            return;
        }

        AddIfPresent(logEvent, propertyFactory, "ClientId", requestData.ClientId);
        AddIfPresent(logEvent, propertyFactory, "TenantCode", requestData.TenantCode);
        AddIfPresent(logEvent, propertyFactory, "LoginUserId", requestData.LoginUserId);
        // The CorrelationToken value is logged under the name CorrelationId. Null or empty values
        // are skipped, and properties already on the event are kept.
        AddIfPresent(logEvent, propertyFactory, "CorrelationId", requestData.CorrelationToken);

        // Human-readable prefix used by the console output template. Only present fields are
        // included, so a single space separates what's actually available.
        var displayPrefix = BuildDisplayPrefix(requestData);
        if (displayPrefix.Length > 0)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("RequestContext", displayPrefix, destructureObjects: false));
        }
    }

    /// <summary>
    /// For example, ClientId "c1" and CorrelationToken "x9" alone give "ClientId=c1
    /// CorrelationId=x9 ", where the trailing space separates it from the message. If every field
    /// is empty, the result is an empty string.
    /// </summary>
    internal static string BuildDisplayPrefix(IRequestData requestData)
    {
        var builder = new StringBuilder();
        AppendSegment(builder, "ClientId", requestData.ClientId);
        AppendSegment(builder, "TenantCode", requestData.TenantCode);
        AppendSegment(builder, "LoginUserId", requestData.LoginUserId);
        AppendSegment(builder, "CorrelationId", requestData.CorrelationToken);

        if (builder.Length > 0)
        {
            builder.Append(' ');
        }

        return builder.ToString();
    }

    private static void AppendSegment(StringBuilder builder, string name, string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        if (builder.Length > 0)
        {
            builder.Append(' ');
        }

        builder.Append(name);
        builder.Append('=');
        builder.Append(value);
    }

    private static void AddIfPresent(LogEvent logEvent, ILogEventPropertyFactory propertyFactory, string name, string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty(name, value, destructureObjects: false));
    }
}
