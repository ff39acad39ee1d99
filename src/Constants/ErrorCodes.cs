namespace CYVITIX.Service.Base.Constants;

/// <summary>
/// Contains standardized error code constants for API responses
/// </summary>
public static class ErrorCodes
{
    /// <summary>
    /// Input validation and format errors
    /// </summary>
    public static readonly string InvalidInput = "InvalidInput";
    
    /// <summary>
    /// Business logic and state validation errors
    /// </summary>
    public static readonly string InvalidOperation = "InvalidOperation";
    
    /// <summary>
    /// Phone number validation and format errors
    /// </summary>
    public static readonly string InvalidPhoneNumbers = "InvalidPhoneNumbers";
    
    /// <summary>
    /// GDPR consent failures
    /// </summary>
    public static readonly string GDPRConsentFailure = "GDPRConsentFailure";
    
    /// <summary>
    /// License quota limit exceeded
    /// </summary>
    public static readonly string LicenseQuotaExceeded = "LicenseQuotaExceeded";

    /// <summary>
    /// Product seat quota limit exceeded
    /// </summary>
    public static readonly string ProductSeatQuotaExceeded = "ProductSeatQuotaExceeded";

    /// <summary>
    /// Product not enabled for tenant
    /// </summary>
    public static readonly string ProductNotEnabled = "ProductNotEnabled";

    /// <summary>
    /// Database creation failures
    /// </summary>
    public static readonly string DbCreationFailure = "DbCreationFailure";
    
    /// <summary>
    /// MongoDB collection creation failures
    /// </summary>
    public static readonly string CollectionCreationFailure = "CollectionCreationFailure";
    
    /// <summary>
    /// Document persistence concurrency failures
    /// </summary>
    public static readonly string DocumentPersistConcurrencyFailure = "DocumentPersistConcurrencyFailure";
    
    /// <summary>
    /// Route optimization processing errors
    /// </summary>
    public static readonly string OptimizationError = "OptimizationError";
    
    /// <summary>
    /// Salesforce API integration failures
    /// </summary>
    public static readonly string SalesforceFailure = "SalesforceFailure";
    
    /// <summary>
    /// Twilio API integration failures
    /// </summary>
    public static readonly string TwilioFailure = "TwilioFailure";
    
    /// <summary>
    /// Contact reconnection failures during manual retry
    /// </summary>
    public static readonly string TwilioContactReconnectFailure = "TwilioContactReconnectFailure";

    /// <summary>
    /// Service unavailable errors
    /// </summary>
    public static readonly string ServiceNotAvaliable = "ServiceNotAvaliableResponse";
    
    /// <summary>
    /// Resource not found errors
    /// </summary>
    public static readonly string NotFound = "NotFoundResponse";
    
    /// <summary>
    /// Conflict and duplicate resource errors
    /// </summary>
    public static readonly string Conflict = "ConflictResponse";

    /// <summary>
    /// Authentication failures
    /// </summary>
    public static readonly string Unauthorized = "UnauthorizedResponse";
    
    /// <summary>
    /// Authorization failures
    /// </summary>
    public static readonly string Forbidden = "ForbiddenResponse";
    /// <summary>
    /// Remote payment service operation failures
    /// </summary>
    public static readonly string RemotePaymentFailure = "RemotePaymentFailure";
    
    /// <summary>
    /// Remote CRM service operation failures
    /// </summary>
    public static readonly string RemoteCRMFailure = "RemoteCRMFailure";

    /// <summary>
    /// Custom field validation errors
    /// </summary>
    public static readonly string CustomFieldValidationError = "CustomFieldValidationError";

    /// <summary>
    /// Internal server errors
    /// </summary>
    public static readonly string InternalServerError = "InternalServerError";
}
