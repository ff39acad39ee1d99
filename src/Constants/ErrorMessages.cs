namespace CYVITIX.Service.Base.Constants;

/// <summary>
/// Contains standardized error message constants for background services
/// </summary>
public static class ErrorMessages
{
    /// <summary>
    /// Login user ID validation errors
    /// </summary>
    public static readonly string LoginUserIdRequired = "Login user ID is required";
    
    /// <summary>
    /// Tenant code validation errors
    /// </summary>
    public static readonly string TenantCodeRequired = "Tenant code is required";
    
    /// <summary>
    /// Tenant settings not found errors
    /// </summary>
    public static readonly string TenantSettingsNotFound = "Tenant settings not found";
    
    /// <summary>
    /// JWT claims missing tenant code
    /// </summary>
    public static readonly string TenantCodeClaimNotFound = "Tenant code is required in JWT claims";
    
    /// <summary>
    /// JWT claims missing user ID
    /// </summary>
    public static readonly string UserIdClaimNotFound = "User ID is required in JWT claims";

    /// <summary>
    /// User lookup failed
    /// </summary>
    public static readonly string UserNotFound = "User not found";
    
    /// <summary>
    /// User does not have required permission
    /// </summary>
    public static readonly string UserPermissionDenied = "User does not have required permission";
}
