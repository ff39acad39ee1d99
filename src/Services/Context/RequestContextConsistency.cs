/*
 * Checks that identity values in request headers agree with those in the token, that each present
 * value has a valid format, and that a token carrying a tenant code also carries a UAM user id
 * unless its client id is one of the listed machine or apex clients. Both public entry points lead
 * into ValidateCore, and the two header-match helpers are public and can be called alone. The
 * checks run in a fixed order, so the first failed check decides the error, and this file's own
 * checks raise InvalidDataException.
 */
using System.IO;

namespace CYVITIX.Service.Base.Services.Context;

public static class RequestContextConsistency
{
    /// <summary>
    /// Stricter downstream validation after <see cref="CYVITIX.Service.Base.Grpc.SpaceGateGrpcAuthInterceptor"/>:
    /// SpaceGate user tokens must carry uamUserId; tenant machine and apex service identities may have tenantCode without uamUserId.
    /// </summary>
    public static void ValidateAuthenticatedRequest(SpaceGateIdentityContext context)
    {
        ValidateCore(context, enforceUserTokenShape: true);
    }

    /// <summary>
    /// Same as <see cref="ValidateAuthenticatedRequest"/> but intended for apexapi → domain hops only.
    /// </summary>
    public static void ValidateForDownstreamForwarding(IRequestData requestData)
    {
        // A null argument fails here, before any identity context is built from the request data.
        ArgumentNullException.ThrowIfNull(requestData);
        ValidateCore(SpaceGateIdentityContext.From(requestData), enforceUserTokenShape: true);
    }

    /// <summary>
    /// Runs the header-versus-token comparisons first, then the format checks on each value, then
    /// the presence rules, and last the user-token shape rule, which runs only when
    /// enforceUserTokenShape is true.
    /// </summary>
    private static void ValidateCore(SpaceGateIdentityContext context, bool enforceUserTokenShape)
    {
        EnsureLoginUserMatches(context.LoginUserIdHeader, context.UamUserId);
        EnsureTenantMatches(context.TenantCodeHeader, context.TenantCodeFromToken);

        // Each lambda turns the bool-plus-out-error form of a format check into a (valid, error)
        // tuple, and the last argument is the label that names the field.
        SpaceGateIdentityFormats.ValidateOptionalValue(
            context.UamUserId,
            v => SpaceGateIdentityFormats.IsValidUamUserId(v, out string? err) ? (true, null) : (false, err),
            "token uamUserId");

        SpaceGateIdentityFormats.ValidateOptionalValue(
            context.LoginUserIdHeader,
            v => SpaceGateIdentityFormats.IsValidUamUserId(v, out string? err) ? (true, null) : (false, err),
            "header X-Login-UserId");

        SpaceGateIdentityFormats.ValidateOptionalValue(
            context.TenantCodeFromToken,
            v => SpaceGateIdentityFormats.IsValidTenantCode(v, out string? err) ? (true, null) : (false, err),
            "token tenantCode");

        SpaceGateIdentityFormats.ValidateOptionalValue(
            context.TenantCodeHeader,
            v => SpaceGateIdentityFormats.IsValidTenantCode(v, out string? err) ? (true, null) : (false, err),
            "header X-Tenant-Code");

        SpaceGateIdentityFormats.ValidateOptionalValue(
            context.ClientId,
            v => SpaceGateIdentityFormats.IsValidClientId(v, out string? err) ? (true, null) : (false, err),
            "client_id");

        SpaceGateIdentityFormats.ValidateOptionalValue(
            context.ZitadelSubject,
            v => SpaceGateIdentityFormats.IsValidZitadelSubject(v, out string? err) ? (true, null) : (false, err),
            "token sub");

        // A login user id without a tenant code is rejected. For example, LoginUserId "u1" with an
        // empty TenantCode throws, while a tenant code with no user passes.
        if (!string.IsNullOrEmpty(context.LoginUserId) && string.IsNullOrEmpty(context.TenantCode))
            throw new InvalidDataException("tenantCode is required when login user id is present.");

        // The same presence rule applied to the token alone: uamUserId requires the token's own
        // tenantCode, and the header value is not consulted here.
        if (!string.IsNullOrEmpty(context.UamUserId) && string.IsNullOrEmpty(context.TenantCodeFromToken))
            throw new InvalidDataException("token tenantCode is required when token uamUserId is present.");

        if (!enforceUserTokenShape)
            return;

        // Example: a token with tenantCode "t1", no uamUserId and client_id "viqapex" passes, but
        // the same token with client_id "portal" throws. A token with neither value passes.
        if (string.IsNullOrEmpty(context.UamUserId)
            && !string.IsNullOrEmpty(context.TenantCodeFromToken)
            && !IsTenantMachineOrApexClient(context.ClientId))
        {
            throw new InvalidDataException(
                "SpaceGate user token has tenantCode but is missing uamUserId (complement action may not have run).");
        }
    }

    /// <summary>
    /// All comparisons here ignore case. "SF-Integration-42" matches the prefix, "sf-integrationx"
    /// matches nothing, and a null or whitespace id gives false.
    /// </summary>
    private static bool IsTenantMachineOrApexClient(string? clientId)
    {
        if (string.IsNullOrWhiteSpace(clientId))
            return false;

        if (clientId.StartsWith("sf-integration-", StringComparison.OrdinalIgnoreCase)
            || string.Equals(clientId, "sf-integration", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return string.Equals(clientId, "viqapex", StringComparison.OrdinalIgnoreCase)
            || string.Equals(clientId, "rp-apex", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only the header is normalized, and the token value is used as given. An empty side leaves
    /// nothing to compare, so the check passes. Otherwise the codes must match exactly, including
    /// case, so "Acme" against "acme" throws.
    /// </summary>
    public static void EnsureTenantMatches(string? tenantCodeHeader, string? tenantCodeFromToken)
    {
        tenantCodeHeader = TransportHeaderNormalizer.Normalize(tenantCodeHeader);
        if (string.IsNullOrEmpty(tenantCodeHeader) || string.IsNullOrEmpty(tenantCodeFromToken))
            return;

        if (string.Equals(tenantCodeHeader, tenantCodeFromToken, StringComparison.Ordinal))
            return;

        throw new InvalidDataException(
            $"Header tenant code '{tenantCodeHeader}' does not match token tenantCode '{tenantCodeFromToken}'.");
    }

    /// <summary>
    /// Unlike tenant codes, user ids are compared ignoring case, so "ABC" in the header matches
    /// "abc" in the token.
    /// </summary>
    public static void EnsureLoginUserMatches(string? loginUserIdHeader, string? uamUserIdFromToken)
    {
        loginUserIdHeader = TransportHeaderNormalizer.Normalize(loginUserIdHeader);
        if (string.IsNullOrEmpty(loginUserIdHeader) || string.IsNullOrEmpty(uamUserIdFromToken))
            return;

        if (string.Equals(loginUserIdHeader, uamUserIdFromToken, StringComparison.OrdinalIgnoreCase))
            return;

        throw new InvalidDataException(
            $"Header login user id '{loginUserIdHeader}' does not match token uamUserId '{uamUserIdFromToken}'.");
    }
}
