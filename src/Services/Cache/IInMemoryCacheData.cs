/*
 * Typed in-memory cache keyed by string and limited to reference types. Set accepts optional
 * absolute and unused-time expiry and returns the data.
 */
namespace CYVITIX.Service.Base.Services.Cache;

public interface IInMemoryCacheData
{
    T GetCacheRecord<T>(string recordId) where T : class;

    bool RemoveCacheRecord<T>(string recordId) where T : class;

    T SetCacheRecord<T>(string recordKey, T data,
        TimeSpan? absoluteExpireTime = null,
        TimeSpan? unusedExpireTime = null) where T : class;
}
