/*
 * Declares a tenant-scoped document cache: writes by tenant code with an optional time-to-live and
 * key choice, reads by tenant and ID or by a plain key, eviction by ID, and reads of the cache
 * server's info. Building keys from tenant codes and IDs is left to implementations.
 */
using StackExchange.Redis.Extensions.Core.Models;
using cyvitix.services.core.Documents;

namespace CYVITIX.Service.Base.Services.Cache;

public interface IDocumentCache
{
    Task<bool> CacheAsync<T>(string tenantCode, T document, TimeSpan? timeToLive = null, bool includeIdInKey = true) where T : IDocument;
    Task<bool> CacheAsync<T>(string tenantCode, T document, Func<T, string> keyPicker, TimeSpan? timeToLive = null) where T : IDocument;
    Task<bool> CacheAsync<T>(string tenantCode, IEnumerable<T> documents, TimeSpan? timeToLive = null) where T : IDocument;
    /// <summary>
    /// Unlike the CacheAsync overloads, this takes the whole key and no tenant code.
    /// </summary>
    Task<bool> AddAsync<T>(string key, T document, TimeSpan? timeToLive = null) where T : IDocument;
    Task <T?> TryGetAsync<T>(string tenantCode, string id);
    Task <T?> TryGetAsync<T>(string tenantCode);
    Task<T?> GetAsync<T>(string key);
    Task<bool> CacheEvictAsync<T>(string tenantCode, string id);
    Task<InfoDetail[]> GetInfoCategorizedAsync();
    Task<Dictionary<string, string>> GetInfoAsync();
}
