/*
 * Declares the persistence contract for API keys: lookup by hash, create, update, delete, and
 * per-user and all-keys queries scoped by a tenant context.
 */
using OElite;
using OElite.Data;
using Dravonix.Common.Authentication;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for API key persistence
/// </summary>
public interface IApiKeyRepository : IDataRepository<DravonixDbCentre>
{
    /// <summary>
    /// Gets an API key by its hash
    /// </summary>
    Task<ApiKey> GetByHashAsync(string keyHash);

    Task<ApiKey> CreateAsync(ApiKey apiKey);
    Task<ApiKey> UpdateAsync(ApiKey apiKey);
    Task<bool> DeleteAsync(string apiKeyId);
    Task<ApiKeyCollection> GetByUserIdAsync(string userId, ITenantContext tenantContext);
    
    
    /// <summary>
    /// These default implementations forward to CreateAsync and UpdateAsync, so implementers only
    /// have to supply those two methods.
    /// </summary>
    Task<ApiKey> CreateApiKeyAsync(ApiKey apiKey) => CreateAsync(apiKey);
    Task<ApiKey> UpdateApiKeyAsync(ApiKey apiKey) => UpdateAsync(apiKey);
    Task<ApiKeyCollection> GetApiKeysByUserAsync(string userId, ITenantContext tenantContext);
    Task<ApiKeyCollection> GetAllApiKeysAsync(ITenantContext tenantContext);
}
