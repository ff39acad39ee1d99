/*
 * Copies the current HTTP request's context values into the metadata of an outgoing gRPC call. The
 * singleton forwarder finds the active HttpContext through the accessor and resolves IRequestData
 * from that request's scoped services. It returns early, with a debug log, when there is no
 * request, no registered request data, or nothing to send. GrpcOutboundContextMetadata does the
 * writing: it returns false without validating when all six values are empty. Otherwise it runs
 * the consistency check before adding any key, and by default it keeps keys already present in the
 * metadata.
 */
namespace CYVITIX.Service.Base.Grpc;

using global::Grpc.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ServiceRegister;
using CYVITIX.Service.Base.Services.Context;

[SingletonService(includeInterfaces: false)]
public sealed class GrpcOutboundContextForwarder : IGrpcOutboundContextForwarder
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<GrpcOutboundContextForwarder> _logger;

    public GrpcOutboundContextForwarder(
        IHttpContextAccessor httpContextAccessor,
        ILogger<GrpcOutboundContextForwarder> logger)
    {
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
    }

    public void Forward(Metadata metadata)
    {
        ArgumentNullException.ThrowIfNull(metadata);

        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext is null)
        {
            _logger.LogDebug("Skipping outbound gRPC context forward: no active HttpContext");
            return;
        }

        // GetService returns null instead of throwing when the type is not registered, which leads
        // to the skip below.
        var requestData = httpContext.RequestServices.GetService<IRequestData>();
        if (requestData is null)
        {
            _logger.LogDebug("Skipping outbound gRPC context forward: IRequestData is not registered");
            return;
        }

        if (!GrpcOutboundContextMetadata.TryApply(requestData, metadata))
        {
            _logger.LogDebug("Skipping outbound gRPC context forward: no context values to forward");
            return;
        }

        // Only the tenant and user are logged; the tokens and the signature are left out of the
        // log.
        _logger.LogDebug(
            "Forwarded outbound gRPC context (tenant={TenantCode}, user={LoginUserId})",
            requestData.TenantCode,
            requestData.LoginUserId);
    }
}

internal static class GrpcOutboundContextMetadata
{
    public static bool TryApply(IRequestData requestData, Metadata metadata, bool skipExistingKeys = true)
    {
        ArgumentNullException.ThrowIfNull(requestData);
        ArgumentNullException.ThrowIfNull(metadata);

        if (!HasAnyContext(requestData))
        {
            return false;
        }

        // Validation runs before any Add call, so if it throws the metadata has not been changed.
        RequestContextConsistency.ValidateForDownstreamForwarding(requestData);

        // Each value is added on its own, and empty values are skipped. For example, request data
        // that holds only a tenant adds just X-Tenant-Code.
        Add(metadata, "X-Correlation-Token", requestData.CorrelationToken, skipExistingKeys);
        Add(metadata, "X-Continuation-Token", requestData.ContinuationToken, skipExistingKeys);
        Add(metadata, "X-Login-UserId", requestData.LoginUserId, skipExistingKeys);
        Add(metadata, "X-Client-Id", requestData.ClientId, skipExistingKeys);
        Add(metadata, "SF-Signature", requestData.SFSignature, skipExistingKeys);
        Add(metadata, "X-Tenant-Code", requestData.TenantCode, skipExistingKeys);
        return true;
    }

    internal static bool HasAnyContext(IRequestData requestData)
    {
        return !string.IsNullOrEmpty(requestData.CorrelationToken)
            || !string.IsNullOrEmpty(requestData.ContinuationToken)
            || !string.IsNullOrEmpty(requestData.LoginUserId)
            || !string.IsNullOrEmpty(requestData.ClientId)
            || !string.IsNullOrEmpty(requestData.SFSignature)
            || !string.IsNullOrEmpty(requestData.TenantCode);
    }

    private static void Add(Metadata metadata, string key, string value, bool skipExistingKeys)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }

        // When skipping is on, a key the caller has already set wins. An existing X-Tenant-Code
        // stays, and the request data's tenant is not added as a second entry.
        if (skipExistingKeys && GrpcIncomingContextApplier.GetMetadataValue(metadata, key) is not null)
        {
            return;
        }

        metadata.Add(key, value);
    }
}
