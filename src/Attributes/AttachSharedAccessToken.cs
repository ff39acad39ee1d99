namespace CYVITIX.Service.Base.Attributes;

/// <summary>
/// Attribute to mark properties that should have shared access tokens attached before Swagger generation
/// Used with AttachSharedAccessTokenFilter to preserve token duration and permissions
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class AttachSharedAccessToken : Attribute
{
    /// <summary>
    /// Optional custom expiration in hours (overrides JWT-based calculation)
    /// </summary>
    public int? CustomExpirationHours { get; set; }
    
    /// <summary>
    /// DEPRECATED: Write permissions are no longer supported for security reasons
    /// All signed URLs are now read-only
    /// </summary>
    [Obsolete("Write access is not supported. All signed URLs are read-only for security.")]
    public bool AllowWrite { get; set; } = false;
    
    /// <summary>
    /// DEPRECATED: Permissions are always read-only for security reasons
    /// </summary>
    [Obsolete("Custom permissions are not supported. All signed URLs are read-only for security.")]
    public string? CustomPermissions { get; set; } = null;
    
    /// <summary>
    /// Default constructor
    /// </summary>
    public AttachSharedAccessToken() { }
    
    /// <summary>
    /// Constructor with custom expiration
    /// </summary>
    /// <param name="customExpirationHours">Custom expiration time in hours</param>
    public AttachSharedAccessToken(int customExpirationHours)
    {
        // Valid range is 1 to 24 inclusive. For example, 0 and 25 both throw. With the
        // parameterless constructor, CustomExpirationHours stays null.
        if (customExpirationHours <= 0 || customExpirationHours > 24)
            throw new ArgumentOutOfRangeException(nameof(customExpirationHours), "Expiration hours must be between 1 and 24");
        
        CustomExpirationHours = customExpirationHours;
    }
    
}
