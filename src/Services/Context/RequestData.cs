using Microsoft.AspNetCore.Http;
using CYVITIX.Service.Base.Constants;

namespace CYVITIX.Service.Base.Services.Context;

/// <summary>
/// The current request's identity, read from the HttpContext at each access, so headers that the
/// gRPC context applier writes later in the request are seen. Register it scoped, after
/// AddHttpContextAccessor.
/// </summary>
public sealed class RequestData : IRequestData
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public RequestData(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public string CorrelationToken => GetHeaderValue(Headers.CorrelationToken) ?? string.Empty;

    public string ContinuationToken => GetHeaderValue(Headers.ContinuationToken) ?? string.Empty;

    public string SFSignature => GetHeaderValue(Headers.SFSignature) ?? string.Empty;

    public string ClientIdHeader => GetHeaderValue(Headers.ClientId) ?? string.Empty;

    public string LoginUserIdHeader => GetHeaderValue(Headers.LoginUserId) ?? string.Empty;

    public string TenantCodeHeader => GetHeaderValue(Headers.TenantHeader) ?? string.Empty;

    public string? UamUserId => GetClaimValue(JwtClaims.UamUserId);

    public string? TenantCodeFromToken => GetClaimValue(JwtClaims.TenantCode);

    public string? ZitadelSubject => GetClaimValue(JwtClaims.ZitadelSubject);

    // The token's value wins; the header is the fallback for callers without one.
    public string? LoginUserId => UamUserId ?? TransportHeaderNormalizer.Normalize(LoginUserIdHeader);

    public string? TenantCode => TenantCodeFromToken ?? TransportHeaderNormalizer.Normalize(TenantCodeHeader);

    public string? ClientId => GetClaimValue(JwtClaims.ClientId) ?? TransportHeaderNormalizer.Normalize(ClientIdHeader);

    public string GetUserAppPlatfrom() => ClientId ?? string.Empty;

    public string? GetClaimValue(string claimType) =>
        SpaceGateTokenClaimReader.GetClaim(_httpContextAccessor.HttpContext?.User, claimType);

    public string? GetHeaderValue(string key) =>
        _httpContextAccessor.HttpContext?.Request.Headers.TryGetValue(key, out var value) == true
            ? value.FirstOrDefault()
            : null;
}
