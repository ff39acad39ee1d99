namespace CYVITIX.Service.Base.Models;

/// <summary>
/// Snapshot used when emitting platform usage (Application Insights custom
/// events, OpenTelemetry activity).
/// </summary>
public sealed class PlatformUsageRecord
{
    public string ActionKey { get; init; } = string.Empty;

    public string RouteTemplate { get; init; } = string.Empty;

    public string UserId { get; init; } = string.Empty;

    public string TenantCode { get; init; } = string.Empty;

    /// <summary>
    /// Left null when no resource applies, unlike the identity fields above, which default to an
    /// empty string.
    /// </summary>
    public string ResourceId { get; init; }

    public int StatusCode { get; init; }

    public long DurationMs { get; init; }

    /// <summary>
    /// Null when the request carried no correlation token; readers must check before use.
    /// </summary>
    public string CorrelationToken { get; init; }

    public string ClientId { get; init; }

    /// <summary>
    /// Full User-Agent string, when retained.
    /// </summary>
    public string UserAgent { get; init; }

    /// <summary>
    /// Client IP address.
    /// </summary>
    public string ClientIp { get; init; }
}
