/*
 * Maps a service name to gRPC and HTTP URLs from ServiceDiscoveryOptions. A per-service override,
 * looked up by name ignoring case, wins when it has a gRPC URL. Otherwise the name is reduced to a
 * lowercase slug and substituted into the URL patterns, and ResolvedServiceEndpoint carries the
 * result as read-only values.
 */
using Microsoft.Extensions.Options;
using CYVITIX.Service.Base.Models.Discovery;

namespace CYVITIX.Service.Base.Services.Discovery;

public sealed class ResolvedServiceEndpoint
{
    public ResolvedServiceEndpoint(string serviceName, string grpcUrl, string httpUrl)
    {
        ServiceName = serviceName;
        GrpcUrl = grpcUrl;
        HttpUrl = httpUrl;
    }

    public string ServiceName { get; }

    public string GrpcUrl { get; }

    public string HttpUrl { get; }
}

public interface IServiceEndpointResolver
{
    bool TryResolve(string serviceName, out ResolvedServiceEndpoint? endpoint);
}

public sealed class ServiceEndpointResolver : IServiceEndpointResolver
{
    private readonly ServiceDiscoveryOptions _options;

    public ServiceEndpointResolver(IOptions<ServiceDiscoveryOptions> options)
    {
        _options = options.Value;
    }

    public bool TryResolve(string serviceName, out ResolvedServiceEndpoint? endpoint)
    {
        endpoint = null;

        // Without a gRPC pattern nothing resolves, not even names that have an override.
        if (string.IsNullOrWhiteSpace(serviceName) || string.IsNullOrWhiteSpace(_options.GrpcUrlPattern))
            return false;

        var slug = ResolveSlug(serviceName);
        // The slug is checked before overrides, so a name such as "CYVITIX.", whose slug is empty,
        // fails even when it has an override entry.
        if (string.IsNullOrWhiteSpace(slug))
            return false;

        if (TryGetOverride(serviceName, out string grpcUrl, out string httpUrl))
        {
            endpoint = new ResolvedServiceEndpoint(serviceName, grpcUrl, httpUrl);
            return true;
        }

        // Example: the name "space.api" with the pattern "grpc-{slug}" gives "grpc-api". Every
        // "{slug}" is replaced, and the placeholder is matched case-sensitively.
        var resolvedGrpcUrl = _options.GrpcUrlPattern.Replace("{slug}", slug, StringComparison.Ordinal);
        // Without an HTTP pattern, the gRPC pattern serves for both URLs.
        var resolvedHttpUrl = string.IsNullOrWhiteSpace(_options.HttpUrlPattern)
            ? _options.GrpcUrlPattern
            : _options.HttpUrlPattern;
        resolvedHttpUrl = resolvedHttpUrl.Replace("{slug}", slug, StringComparison.Ordinal);

        endpoint = new ResolvedServiceEndpoint(serviceName, resolvedGrpcUrl, resolvedHttpUrl);
        return true;
    }

    private bool TryGetOverride(string serviceName, out string grpcUrl, out string httpUrl)
    {
        grpcUrl = string.Empty;
        httpUrl = string.Empty;

        if (_options.Overrides is not { Count: > 0 })
            return false;

        if (!TryGetOverrideEntry(serviceName, out ServiceEndpointOverride? entry))
            return false;

        // An entry without a gRPC URL falls back to the patterns, and a blank HTTP URL reuses the
        // trimmed gRPC URL.
        if (string.IsNullOrWhiteSpace(entry?.GrpcUrl))
            return false;

        grpcUrl = entry!.GrpcUrl.Trim();
        httpUrl = string.IsNullOrWhiteSpace(entry.HttpUrl) ? grpcUrl : entry.HttpUrl.Trim();
        return true;
    }

    private bool TryGetOverrideEntry(string serviceName, out ServiceEndpointOverride? entry)
    {
        entry = null;
        // The first key equal to the name, ignoring case, decides the result. A null value there
        // returns false without trying later keys.
        foreach (KeyValuePair<string, ServiceEndpointOverride> candidate in _options.Overrides)
        {
            if (!string.Equals(candidate.Key, serviceName, StringComparison.OrdinalIgnoreCase))
                continue;

            entry = candidate.Value;
            return entry is not null;
        }

        return false;
    }

    // Accepts either bare slugs ("api") or dotted service names ("space.api" -> "api").
    private static string ResolveSlug(string serviceName)
    {
        // Example: " CYVITIX.Space.Api " is trimmed and loses its prefix to become "Space.Api",
        // keeps the part after the last dot, "Api", and returns "api". A trailing dot, as in
        // "space.", keeps the whole value.
        var value = serviceName.Trim();
        if (value.StartsWith("CYVITIX.", StringComparison.OrdinalIgnoreCase))
            value = value["CYVITIX.".Length..];

        var lastDot = value.LastIndexOf('.');
        if (lastDot >= 0 && lastDot < value.Length - 1)
            value = value[(lastDot + 1)..];

        return value.ToLowerInvariant();
    }
}
