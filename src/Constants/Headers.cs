/*
 * Header names shared across the service, kept as constants so that code reading and writing
 * requests uses identical strings.
 */
namespace CYVITIX.Service.Base.Constants;

public static class Headers
{
    /// <summary>
    /// Most custom names use the X- prefix, while Authorization is the standard HTTP header and
    /// SF-Signature has no prefix.
    /// </summary>
    public const string TenantHeader = "X-Tenant-Code";
    public const string Authorization = "Authorization";
    public const string CorrelationToken = "X-Correlation-Token";
    public const string ContinuationToken = "X-Continuation-Token";
    public const string LoginUserId = "X-Login-UserId";
    public const string LoginUserToken = "X-User-Token";
    public const string ProcessDuration = "X-Process-Duration";
    public const string ClientId = "X-Client-Id";
    public const string SFSignature = "SF-Signature";
    public const string RpUserEmail = "X-RP-User-Email";
}
