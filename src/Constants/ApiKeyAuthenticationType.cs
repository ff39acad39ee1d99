namespace CYVITIX.Service.Base.Constants;

/// <summary>
/// Constants for API key authentication
/// </summary>
public static class ApiKeyAuthenticationType
{
    /// <summary>
    /// Authentication scheme name for API key authentication
    /// </summary>
    public const string AuthenticationSchemeApiKey = "ApiKey";
}
