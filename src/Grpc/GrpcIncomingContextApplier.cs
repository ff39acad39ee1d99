using Grpc.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using ProtoBuf.Grpc;
using ServiceRegister;

namespace CYVITIX.Service.Base.Grpc;

/// <summary>
/// Bridges protobuf-net.Grpc <see cref="CallContext"/> metadata into
/// <see cref="IHttpContextAccessor.HttpContext"/>.
///
/// Outbound: ClientTransportProxyHandler injects headers via CallContext.Initialize().
/// Inbound: this class applies forwarded headers to HttpContext.Request.Headers.
///
/// The applier stashes the received metadata in HttpContext.Items so downstream
/// gRPC handlers can inspect what was actually forwarded.
/// </summary>
[SingletonService(false)]
public sealed class GrpcIncomingContextApplier : IGrpcIncomingContextApplier
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<GrpcIncomingContextApplier> _logger;

    public GrpcIncomingContextApplier(
        IHttpContextAccessor httpContextAccessor,
        ILogger<GrpcIncomingContextApplier> logger)
    {
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    /// <summary>
    /// Works with whichever header source ResolveIncomingMetadata finds first, and returns doing
    /// nothing if none hold entries.
    /// </summary>
    public void Apply(CallContext callContext)
        => ApplyMetadata(ResolveIncomingMetadata(callContext));

    /// <summary>
    /// A null serverCallContext gives null metadata, which ApplyMetadata handles as a no-op.
    /// </summary>
    public void Apply(ServerCallContext serverCallContext)
        => ApplyMetadata(serverCallContext?.RequestHeaders);

    private void ApplyMetadata(Metadata metadata)
    {
        // Empty or missing metadata leaves HttpContext untouched, including Items.
        if (metadata is null || metadata.Count == 0)
        {
            _logger.LogDebug("No incoming gRPC metadata to apply to HttpContext");
            return;
        }

        var httpContext = _httpContextAccessor.HttpContext;
        // Happens outside an HTTP request scope, for example when the call runs with no ambient
        // context, so there is nowhere to copy headers to.
        if (httpContext is null)
        {
            _logger.LogWarning("Incoming gRPC metadata present ({MetadataCount} entries) but HttpContext is null",
                metadata.Count);
            return;
        }

        _logger.LogDebug("Applying gRPC metadata entries: {MetadataKeys}",
            string.Join(", ", metadata.Select(entry => entry.Key)));

        // Stash metadata so token-preservation filters and token readers can
        // inspect what was actually forwarded before they consume or clear
        // the short-lived request-scoped token holder.
        httpContext.Items[GrpcIncomingContextKeys.MetadataItemKey] = metadata;

        // Only allow-listed names are copied, and each overwrites any header of that name already
        // on the request. An empty value never clears an existing header.
        foreach (var headerName in GrpcIncomingContextKeys.ForwardedHeaderNames)
        {
            var value = GetMetadataValue(metadata, headerName);
            if (!string.IsNullOrEmpty(value))
            {
                httpContext.Request.Headers[headerName] = value;
            }
        }

        // Normalize legacy tenant-header typo so downstream handlers see X-Tenant-Code.
        if (string.IsNullOrEmpty(httpContext.Request.Headers["X-Tenant-Code"]))
        {
            // Used only when no X-Tenant-Code was present, either on the request or from the
            // forwarded metadata, so the correct spelling always wins.
            var legacyTenant = GetMetadataValue(metadata, "X-Tenent-Code");
            if (!string.IsNullOrEmpty(legacyTenant))
            {
                httpContext.Request.Headers["X-Tenant-Code"] = legacyTenant;
            }
        }
    }

    /// <summary>
    /// protobuf-net.Grpc exposes inbound headers in several places:
    /// <see cref="CallContext.ServerCallContext"/><c>.RequestHeaders</c> for hosted services,
    /// <see cref="CallContext.RequestHeaders"/>, and the legacy
    /// <see cref="CallContext.CallOptions"/><c>.Headers</c> surface. The first non-empty one wins.
    /// </summary>
    internal static Metadata ResolveIncomingMetadata(CallContext callContext)
    {
        // Server request headers take precedence. A collection that exists but is empty falls
        // through to the next source instead of being returned.
        var serverRequestHeaders = callContext.ServerCallContext?.RequestHeaders;
        if (serverRequestHeaders is not null && serverRequestHeaders.Count > 0)
        {
            return serverRequestHeaders;
        }

        var requestHeaders = callContext.RequestHeaders;
        if (requestHeaders is not null && requestHeaders.Count > 0)
        {
            return requestHeaders;
        }

        var callOptionHeaders = callContext.CallOptions.Headers;
        if (callOptionHeaders is not null && callOptionHeaders.Count > 0)
        {
            return callOptionHeaders;
        }

        // Null means no source had entries; callers treat this the same as empty metadata.
        return null;
    }

    /// <summary>
    /// Keys match case-insensitively, and empty values are skipped. When a key repeats, the last
    /// non-empty value wins. For example, entries a-tenant and B-tenant with matching keys return
    /// B-tenant. Returns null when nothing matches.
    /// </summary>
    internal static string GetMetadataValue(Metadata metadata, string headerName)
    {
        string value = null;
        foreach (var entry in metadata)
        {
            if (string.Equals(entry.Key, headerName, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(entry.Value))
            {
                value = entry.Value;
            }
        }

        return value;
    }
}

/// <summary>
/// Header names applied from client metadata to HttpContext.Request.Headers.
/// </summary>
internal static class GrpcIncomingContextKeys
{
    /// <summary>
    /// HttpContext.Items key under which <see cref="GrpcIncomingContextApplier"/> stores
    /// the actual gRPC metadata received from the client.
    /// </summary>
    public const string MetadataItemKey = "__CYVITIX_GRPC_INCOMING_METADATA__";

    internal static IReadOnlyList<string> ForwardedHeaderNames => ForwardedHeaderNameList;

    /// <summary>
    /// Linear, case-insensitive scan over the allow-list, which is small enough that no lookup set
    /// is needed.
    /// </summary>
    public static bool IsForwardedHeader(string headerName)
    {
        foreach (var candidate in ForwardedHeaderNameList)
        {
            if (string.Equals(candidate, headerName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Allow-list of forwarded headers; any name not listed here never reaches the request headers.
    /// Because the list is declared after ForwardedHeaderNames, only access through the property is
    /// safe at type initialisation.
    /// </summary>
    private static readonly string[] ForwardedHeaderNameList =
    {
        "X-Tenant-Code",
        "X-Client-Id",
        "X-Correlation-Token",
        "X-Continuation-Token",
        "X-Login-UserId",
        "X-User-Token",
        "SF-Signature",
    };
}
