namespace CYVITIX.Service.Base.Services.Redis;

/// <summary>
/// Centralized Redis key naming helper.
/// Ensures consistent typed and tenant-aware cache key generation across services.
/// 
/// Examples:
///   Type key       → "CountryCode"
///   Type + parts   → "TenantRoute.ProcessMessage"
///   Tenant + parts → "TenantA.CampaignInfo.view.12345"
///   Tenant + ID    → "TenantA.CampaignInfo.1234567890"
/// </summary>
public static class RedisHelper
{
    /// <summary>
    /// Builds a standard Redis key from the type name alone.
    /// Useful for global or shared data.
    /// </summary>
    public static string BuildKey<T>() where T : class =>
        typeof(T).Name;

    /// <summary>
    /// Builds a standard Redis key from type name and cache keys.
    /// </summary>
    public static string BuildKey<T>(params string[] args) where T : class =>
        $"{typeof(T).Name}.{string.Join('.', args)}";

    /// <summary>
    /// Builds a standard Redis key from cache keys.
    /// </summary>
    public static string BuildKey(params string[] args) =>
        string.Join('.', args);

    /// <summary>
    /// Builds a tenant-scoped Redis key by combining tenant code, type name, and cache keys.
    /// Ensures all keys are consistently namespaced per tenant.
    /// </summary>
    public static string BuildKey<T>(string tenantCode, params string[] args) where T : class
    {
        var typeName = typeof(T).Name;
        // A tenant code or argument containing "." can produce the same key as a different
        // combination, e.g. ("A.B", "C") and ("A", "B.C").
        return $"{tenantCode}.{typeName}.{string.Join(".", args)}";
    }

    /// <summary>
    /// Convenience overload for single-ID cache entries (e.g. per-record lookups).
    /// </summary>
    public static string BuildKey<T>(string tenantCode, string id) where T : class
    {
        // With exactly one argument after the tenant, this overload is chosen over the params one;
        // both produce the same string.
        var typeName = typeof(T).Name;
        return $"{tenantCode}.{typeName}.{id}";
    }
}
