/*
 * Stores and reads API key records in DbCentre.ApiKeys, supporting lookup by key hash, by user or
 * all, plus create, update and delete. The list queries add an owner-tenant filter only when the
 * tenant context has a current tenant id.
 */
using MongoDB.Driver;
using Dravonix.Common.Authentication;
using OElite.Restme.MongoDb;
using OElite;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Infrastructure;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Authentication;

/// <summary>
/// Repository for API keys.
/// </summary>
public class ApiKeyRepository : DravonixDbRepository, IApiKeyRepository
{
    public ApiKeyRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig) { }

    /// <summary>
    /// Returns one record found by exact equality on KeyHash.
    /// </summary>
    public async Task<ApiKey> GetByHashAsync(string keyHash)
    {
        return await DbCentre.ApiKeys
            .Where(k => k.KeyHash == keyHash)
            .FetchAsync();
    }

    public async Task<ApiKey> CreateAsync(ApiKey apiKey)
    {
        // A new id is assigned only when none is set, so a caller-supplied Id is kept and the same
        // instance comes back with its Id set.
        if (apiKey.Id.IsNullOrEmpty())
            apiKey.Id = DbObjectId.NewId();

        await DbCentre.ApiKeys.ReplaceAsync(apiKey, true);
        return apiKey;
    }

    public async Task<ApiKey> UpdateAsync(ApiKey apiKey)
    {
        await DbCentre.ApiKeys.ReplaceAsync(apiKey, false);
        return apiKey;
    }

    public async Task<bool> DeleteAsync(string apiKeyId)
    {
        var result = await DbCentre.ApiKeys.DeleteAsync(apiKeyId);
        // True only if at least one document was removed, so an unmatched id gives false.
        return result.DeletedCount > 0;
    }

    public async Task<ApiKeyCollection> GetByUserIdAsync(string userId, ITenantContext tenantContext)
    {
        var query = DbCentre.ApiKeys.Where(k => k.UserId == userId);
        if (tenantContext.CurrentTenantId != null)
            query = query.Where(k => k.OwnerTenantId == tenantContext.CurrentTenantId!.Value);
        return await query.FetchAsync<ApiKey, ApiKeyCollection>();
    }

    public async Task<ApiKeyCollection> GetApiKeysByUserAsync(string userId, ITenantContext tenantContext)
    {
        // Delegates to GetByUserIdAsync, with the same tenant filtering.
        return await GetByUserIdAsync(userId, tenantContext);
    }

    public async Task<ApiKeyCollection> GetAllApiKeysAsync(ITenantContext tenantContext)
    {
        IMongoQuery<ApiKey> query = DbCentre.ApiKeys;
        // A null tenant id leaves the query unfiltered, so it returns every key in the collection.
        if (tenantContext.CurrentTenantId != null)
            query = query.Where(k => k.OwnerTenantId == tenantContext.CurrentTenantId!.Value);
        return await query.FetchAsync<ApiKey, ApiKeyCollection>();
    }
}
