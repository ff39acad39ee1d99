namespace CYVITIX.Service.Base.Constants;

/// <summary>
/// Contains standardized JWT claim type constants used across background services
/// </summary>
public static class JwtClaims
{
    /// <summary>
    /// UAM user ID claim type
    /// </summary>
    public static readonly string UamUserId = "uamUserId";
    
    /// <summary>
    /// Tenant code claim type
    /// </summary>
    public static readonly string TenantCode = "tenantCode";

    /// <summary>
    /// Standard JWT subject claim.
    /// </summary>
    public static readonly string ZitadelSubject = "sub";

    /// <summary>
    /// Short claim names as they appear in the raw token. They are matched exactly as written.
    /// </summary>
    public static readonly string LoginUserName = "name";

    public static readonly string LoginUserRoles = "role";

    public static readonly string LoginUserEmail = "email";

    public static readonly string ClientId = "client_id";
    
    public static readonly string Scope = "scope";
}
