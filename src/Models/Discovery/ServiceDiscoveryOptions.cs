namespace CYVITIX.Service.Base.Models.Discovery;

/// <summary>
/// Configurable pattern-based resolver for pod service endpoints. Templates use
/// <c>{slug}</c> which is resolved from the <c>X-Service-Slug</c> stamp (or, if
/// no stamp is present, the <c>environment</c> query parameter) for service-to-service
/// calls and the environment-URL resolver for browser-facing redirects.
///
/// Bound from configuration key <c>ServiceDiscovery</c>:
/// <code>
/// "ServiceDiscovery": {
///   "GrpcUrlPattern": "https://rp-{slug}-grpc",
///   "HttpUrlPattern": "http://rp-{slug}",
///   "Overrides": {
///     "telephony": {
///       "GrpcUrl": "https://rp-telephony-grpc-cust-uat",
///       "HttpUrl": "http://rp-telephony-cust-uat"
///     }
///   }
/// }
/// </code>
///
/// Default patterns mirror the live <c>rp-{slug}</c> Azure App Service host
/// scheme so that localhost dev (where each service binds a pod port directly)
/// continues to function via the <c>Overrides</c> section.
/// </summary>
public sealed class ServiceDiscoveryOptions
{
    /// <summary>
    /// Configuration section that these options bind from; renaming it breaks binding.
    /// </summary>
    public const string SectionName = "ServiceDiscovery";

    /// <summary>Pattern used to construct a peer-to-peer gRPC URL. Supports <c>{slug}</c>.</summary>
    public string GrpcUrlPattern { get; set; } = "https://rp-{slug}-grpc";

    /// <summary>Pattern used to construct a peer-to-peer HTTP/1.1 URL. Supports <c>{slug}</c>.</summary>
    public string HttpUrlPattern { get; set; } = "http://rp-{slug}";

    /// <summary>
    /// Optional per-slug overrides. Each entry takes precedence over the patterns
    /// above for the matching slug. Use this for localhost dev where pod
    /// endpoints bind their own ports (e.g. <c>http://localhost:5308</c>).
    /// </summary>
    public Dictionary<string, ServiceEndpointOverride> Overrides { get; set; } = new();
}

/// <summary>
/// Endpoint override for a specific service slug. Either property may be left
/// null to fall back to the configured pattern for that scheme.
/// </summary>
public sealed class ServiceEndpointOverride
{
    /// <summary>
    /// A null value here falls back to GrpcUrlPattern with the slug substituted in.
    /// </summary>
    public string? GrpcUrl { get; set; }
    /// <summary>
    /// A null value here falls back to HttpUrlPattern with the slug substituted in.
    /// </summary>
    public string? HttpUrl { get; set; }
}
