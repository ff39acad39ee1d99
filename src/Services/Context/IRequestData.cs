/*
 * Read-only per-request data. Raw header values are non-nullable strings, while token and claim
 * values are nullable, and lookups by claim type or header key are also provided.
 */
namespace CYVITIX.Service.Base.Services.Context;

public interface IRequestData
{
    string CorrelationToken { get; }

    string ContinuationToken { get; }

    string SFSignature { get; }

    string ClientIdHeader { get; }

    string LoginUserIdHeader { get; }

    string TenantCodeHeader { get; }

    string? UamUserId { get; }

    string? TenantCodeFromToken { get; }

    string? ZitadelSubject { get; }

    string? LoginUserId { get; }

    string? TenantCode { get; }

    string? ClientId { get; }

    string GetUserAppPlatfrom();

    string GetClaimValue(string claimType);

    string GetHeaderValue(string key);
}
