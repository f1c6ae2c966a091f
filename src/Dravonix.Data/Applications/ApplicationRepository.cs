/*
 * Stores and reads application records in the database centre's applications collection, and keeps
 * every read and delete inside one tenant. The private ForTenant helper builds the base query
 * filtered on the context's tenant id, and each tenant-scoped method chains its own conditions
 * onto that query. AddAsync takes no tenant context and writes the record as given, so its
 * OwnerTenantId decides which tenant can later see it.
 */
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Applications;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Applications;

/// <summary>
/// Repository implementation for application operations, isolated by tenant
/// </summary>
public class ApplicationRepository : DravonixDbRepository, IApplicationRepository
{
    public ApplicationRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig) { }

    public async Task<DravonixApplication> AddAsync(DravonixApplication application)
    {
        // A missing or empty id is replaced with a new one before the write, so the record
        // returned to the caller always carries an id.
        if (application.Id.IsNullOrEmpty())
            application.Id = DbObjectId.NewId();

        await DbCentre.Applications.ReplaceAsync(application, true);
        return application;
    }

    public async Task<DravonixApplication?> GetByIdAsync(DbObjectId id, ITenantContext tenantContext)
        => await ForTenant(tenantContext).Where(a => a.Id == id).FetchAsync();

    public async Task<DravonixApplication?> GetByApplicationIdAsync(string applicationId, ITenantContext tenantContext)
        => await ForTenant(tenantContext).Where(a => a.ApplicationId == applicationId).FetchAsync();

    public async Task<DravonixApplicationCollection> GetByTenantAsync(ITenantContext tenantContext)
        => await ForTenant(tenantContext)
                 .OrderByDescending(a => a.CreatedOnUtc)
                 .Take(QueryLimits.AbsoluteMaxLimit)
                 .FetchAsync<DravonixApplication, DravonixApplicationCollection>();

    public async Task<DravonixApplication?> UpdateAsync(DravonixApplication application, ITenantContext tenantContext)
    {
        // The update goes ahead only if the id is found within the caller's tenant; otherwise it
        // returns null and writes nothing.
        if (await GetByIdAsync(application.Id, tenantContext) == null)
            return null;

        // Only UpdatedOnUtc is refreshed here; CreatedOnUtc is stored as passed in.
        application.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.Applications.ReplaceAsync(application, false);
        return application;
    }

    public async Task<bool> DeleteAsync(DbObjectId id, ITenantContext tenantContext)
        => (await ForTenant(tenantContext).Where(a => a.Id == id).DeleteAsync()).DeletedCount > 0;

    public async Task<bool> ApplicationIdExistsAsync(string applicationId, ITenantContext tenantContext)
        => await ForTenant(tenantContext).Where(a => a.ApplicationId == applicationId).CountAsync() > 0;

    private IMongoQuery<DravonixApplication> ForTenant(ITenantContext tenantContext)
    {
        // A context without a tenant id throws before any query is built, so no tenant-scoped call
        // can run unfiltered.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        return DbCentre.Applications.Where(a => a.OwnerTenantId == tenantId);
    }
}
