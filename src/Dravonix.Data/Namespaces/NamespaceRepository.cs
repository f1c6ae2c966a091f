/*
 * Stores and reads namespace records in the namespaces collection. Lookups by namespace id, the
 * listing and the existence check go through the private ForApplication helper, which matches both
 * the string application id and the context's tenant id, and throws InvalidOperationException when
 * no tenant is set. Lookup, update and delete by database id take no context and search the whole
 * collection.
 */
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Namespaces;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Namespaces;

/// <summary>
/// Repository implementation for namespace operations within an application and tenant
/// </summary>
public class NamespaceRepository : DravonixDbRepository, INamespaceRepository
{
    public NamespaceRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig) { }

    public async Task<DravonixNamespace> AddAsync(DravonixNamespace namespaceEntity)
    {
        // A missing or empty id is replaced with a new one, so the returned record always carries
        // its id.
        if (namespaceEntity.Id.IsNullOrEmpty())
            namespaceEntity.Id = DbObjectId.NewId();

        await DbCentre.Namespaces.ReplaceAsync(namespaceEntity, true);
        return namespaceEntity;
    }

    public async Task<DravonixNamespace?> GetByIdAsync(DbObjectId id)
        => await DbCentre.Namespaces.Where(n => n.Id == id).FetchAsync();

    public async Task<DravonixNamespace?> GetByNamespaceIdAsync(string namespaceId, string applicationId,
                                                                ITenantContext tenantContext)
        => await ForApplication(applicationId, tenantContext).Where(n => n.NamespaceId == namespaceId).FetchAsync();

    public async Task<DravonixNamespaceCollection> GetByApplicationAsync(string applicationId, ITenantContext tenantContext)
        => await ForApplication(applicationId, tenantContext)
                 .OrderByDescending(n => n.CreatedOnUtc)
                 .Take(QueryLimits.AbsoluteMaxLimit)
                 .FetchAsync<DravonixNamespace, DravonixNamespaceCollection>();

    public async Task<DravonixNamespace?> UpdateAsync(DravonixNamespace namespaceEntity)
    {
        // When no record has this id, the method returns null and writes nothing.
        if (await GetByIdAsync(namespaceEntity.Id) == null)
            return null;

        // Only UpdatedOnUtc is refreshed; CreatedOnUtc is stored as passed in.
        namespaceEntity.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.Namespaces.ReplaceAsync(namespaceEntity, false);
        return namespaceEntity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
        => (await DbCentre.Namespaces.Where(n => n.Id == id).DeleteAsync()).DeletedCount > 0;

    public async Task<bool> NamespaceIdExistsAsync(string namespaceId, string applicationId, ITenantContext tenantContext)
        => await ForApplication(applicationId, tenantContext).Where(n => n.NamespaceId == namespaceId).CountAsync() > 0;

    private IMongoQuery<DravonixNamespace> ForApplication(string applicationId, ITenantContext tenantContext)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        // Both conditions must hold, so a namespace of the same application id under another
        // tenant is never matched.
        return DbCentre.Namespaces.Where(n => n.ApplicationId == applicationId && n.OwnerTenantId == tenantId);
    }
}
