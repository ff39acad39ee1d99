using System.Security.Claims;
using CYVITIX.Service.Base.Constants;

namespace CYVITIX.Service.Base.Services.Context;

/// <summary>
/// Reads SpaceGate identity claims from the caller's token; a missing or blank claim gives null.
/// </summary>
public static class SpaceGateTokenClaimReader
{
    public static string? GetUamUserId(ClaimsPrincipal? user) => GetClaim(user, JwtClaims.UamUserId);

    public static string? GetTenantCode(ClaimsPrincipal? user) => GetClaim(user, JwtClaims.TenantCode);

    public static string? GetClientId(ClaimsPrincipal? user) => GetClaim(user, JwtClaims.ClientId);

    internal static string? GetClaim(ClaimsPrincipal? user, string claimType) =>
        TransportHeaderNormalizer.Normalize(user?.FindFirst(claimType)?.Value);
}
