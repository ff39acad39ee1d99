/*
 * Property names for the request log context. Each value equals its constant name and differs from
 * the matching header, for example ClientId versus X-Client-Id.
 */
namespace CYVITIX.Service.Base.Extensions.Logging;

public static class RequestLogContextPropertyNames
{
    public const string ClientId = "ClientId";
    public const string TenantCode = "TenantCode";
    public const string LoginUserId = "LoginUserId";
    public const string CorrelationId = "CorrelationId";
    public const string RequestContext = "RequestContext";
}
