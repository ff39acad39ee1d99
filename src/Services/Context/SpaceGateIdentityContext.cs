/*
 * Holds a snapshot of one request's identity, placing the header values, the token values and the
 * resolved values side by side for consistency checks.
 */
namespace CYVITIX.Service.Base.Services.Context;

/// <summary>
/// The identity values of one request, as RequestContextConsistency checks them.
/// </summary>
public sealed class SpaceGateIdentityContext
{
    public string? LoginUserIdHeader { get; set; }

    public string? UamUserId { get; set; }

    public string? TenantCodeHeader { get; set; }

    public string? TenantCodeFromToken { get; set; }

    public string? ClientId { get; set; }

    public string? ZitadelSubject { get; set; }

    public string? LoginUserId { get; set; }

    public string? TenantCode { get; set; }

    /// <summary>
    /// Reads each value from IRequestData once, at call time. RequestData reads the HttpContext on
    /// each access, so headers changed afterwards do not appear in this snapshot. A null
    /// requestData throws ArgumentNullException.
    /// </summary>
    public static SpaceGateIdentityContext From(IRequestData requestData)
    {
        ArgumentNullException.ThrowIfNull(requestData);
        return new SpaceGateIdentityContext
        {
            LoginUserIdHeader = requestData.LoginUserIdHeader,
            UamUserId = requestData.UamUserId,
            TenantCodeHeader = requestData.TenantCodeHeader,
            TenantCodeFromToken = requestData.TenantCodeFromToken,
            ClientId = requestData.ClientId,
            ZitadelSubject = requestData.ZitadelSubject,
            LoginUserId = requestData.LoginUserId,
            TenantCode = requestData.TenantCode
        };
    }
}
