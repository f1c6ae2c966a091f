/*
 * Stores and retrieves API client records through DbCentre.ApiClients, for single lookups, tenant-
 * and application-scoped listings, field updates, credential checks and counts. Most reads build
 * an ApiClientQuery and send it through GetApiClientsAsync, which turns the query into a filter
 * with ToMongoOdataFilter and applies its paging. The paged variants then run a second count with
 * the same filter, so each returns a page together with the total number of matches. Tenant-scoped
 * methods throw InvalidOperationException before any database call when the tenant context has no
 * current tenant.
 */
using OElite;
using OElite.Data;
using OElite.Restme.MongoDb;
using Dravonix.Common.ApiClients;
using Dravonix.Common.ApiClients.Requests;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.ApiClients;

/// <summary>
///     Repository implementation for API client operations
/// </summary>
public class ApiClientRepository : DravonixDbRepository, IApiClientRepository, IDataRepository<DravonixDbCentre>
{
    /// <summary>
    ///     Initializes a new instance of the ApiClientRepository with dependency injection
    /// </summary>
    /// <param name="dbCentre">Database centre instance</param>
    /// <param name="appConfig">Application configuration</param>
    public ApiClientRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig) { }

    // IApiClientRepository methods
    public async Task<DravonixApiClient?> GetApiClientAsync(ApiClientQuery query)
        => await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).FirstOrDefaultAsync();

    /// <summary>
    /// Every listing method ends here. It builds the filter from the query, passes the query and
    /// the CreatedOnUtc property name to SetQueryOptions, and collects the results into a
    /// DravonixApiClientCollection.
    /// </summary>
    public async Task<DravonixApiClientCollection> GetApiClientsAsync(ApiClientQuery query)
        => await DbCentre.ApiClients.Where(query.ToMongoOdataFilter())
                         .SetQueryOptions(query, nameof(DravonixApiClient.CreatedOnUtc))
                         .ToOEliteCollectionAsync<DravonixApiClientCollection>();

    /// <summary>
    /// Whole-document update: the stored record is replaced with the given object, so every field
    /// is written, not only the changed ones.
    /// </summary>
    public async Task<DravonixApiClient> UpdateApiClientAsync(DravonixApiClient apiClient)
    {
        // The timestamp is stamped on the caller's object before saving, so the returned instance
        // and the stored record carry the same UpdatedOnUtc.
        apiClient.UpdatedOnUtc = DateTime.UtcNow;
        // AddAsync calls ReplaceAsync in the same way, with true in place of false as the second
        // argument.
        await DbCentre.ApiClients.ReplaceAsync(apiClient, false);
        return apiClient;
    }

    /// <summary>
    /// Removes at most one record. FindOneAndDeleteAsync deletes the first document that matches
    /// the query's filter.
    /// </summary>
    public async Task<bool> DeleteApiClientAsync(ApiClientQuery query)
    {
        var filter = query.ToMongoOdataFilter();
        var deleteResult = await DbCentre.ApiClients.FindOneAndDeleteAsync(filter);
        // A null result means nothing matched, so the method returns false and does not throw.
        return deleteResult is not null;
    }

    // Basic entity operations
    public async Task<DravonixApiClient?> GetByIdAsync(DbObjectId id)
        => await DbCentre.ApiClients.Where(c => c.Id == id).FirstOrDefaultAsync();

    /// <summary>
    /// Shares GetApiClientAsync's filter path, with a query whose only field set is ClientId.
    /// </summary>
    public async Task<DravonixApiClient?> GetByClientIdAsync(string clientId)
        => await GetApiClientAsync(new ApiClientQuery { ClientId = clientId });

    /// <summary>
    /// The secret hash is compared in memory after the lookup by ClientId. Unlike
    /// ValidateCredentialsAsync, this does not check IsActive, so an inactive client with matching
    /// credentials is still returned.
    /// </summary>
    public async Task<DravonixApiClient?> GetByClientIdAndSecretAsync(string clientId, string clientSecretHash)
    {
        var client = await GetApiClientAsync(new ApiClientQuery { ClientId = clientId });
        // A missing client or a hash that differs by even one character both give null. The
        // comparison is an exact, case-sensitive string equality.
        return client != null && client.ClientSecretHash == clientSecretHash ? client : null;
    }

    /// <summary>
    /// Callers may leave Id unset. An id is generated here, and a caller-supplied one is kept.
    /// </summary>
    public async Task<DravonixApiClient> AddAsync(DravonixApiClient entity)
    {
        if (entity.Id.IsNullOrEmpty())
            entity.Id = DbObjectId.NewId();

        // Goes through ReplaceAsync rather than an insert, with the flag set to true, unlike the
        // false used by UpdateApiClientAsync.
        await DbCentre.ApiClients.ReplaceAsync(entity, true);
        // The same instance is returned, now carrying the generated Id if one was assigned.
        return entity;
    }

    /// <summary>
    /// Delegates so both update entry points stamp UpdatedOnUtc in one place.
    /// </summary>
    public async Task<DravonixApiClient> UpdateAsync(DravonixApiClient entity)
        => await UpdateApiClientAsync(entity);

    /// <summary>
    /// Deletion by Id happens in two steps: first a lookup by Id to read the record's ClientId,
    /// then a delete by that ClientId through DeleteApiClientAsync.
    /// </summary>
    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var client = await GetByIdAsync(id);
        // Returns false without deleting when the Id is unknown or the record has no ClientId. An
        // empty ClientId would otherwise produce a query with no ClientId condition.
        if (client == null || string.IsNullOrEmpty(client.ClientId))
            return false;

        // FindOneAndDelete removes one record that matches this ClientId.
        return await DeleteApiClientAsync(new ApiClientQuery { ClientId = client.ClientId });
    }

    /// <summary>
    /// Answers by counting matches on Id, so the result is true whenever the count is at least one.
    /// </summary>
    public async Task<bool> ExistsAsync(DbObjectId id)
        => await DbCentre.ApiClients.Where(c => c.Id == id).CountAsync() > 0;

    /// <summary>
    /// Counts across all tenants, with no filter.
    /// </summary>
    public async Task<long> CountAsync()
        => await DbCentre.ApiClients.CountAsync();

    // Tenant-scoped convenience methods
    public async Task<DravonixApiClientCollection> GetPagedAsync(
        ITenantContext tenantContext,
        int pageNumber = 1,
        int pageSize = 50)
        => await GetApiClientsAsync(new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        });

    /// <summary>
    /// Returns the first page of up to maxResults clients for the tenant. Only PageSize is set;
    /// PageIndex keeps its default from ApiClientQuery.
    /// </summary>
    public async Task<DravonixApiClientCollection> GetForTenantAsync(
        ITenantContext tenantContext,
        int maxResults = 1000)
        => await GetApiClientsAsync(new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageSize = maxResults
        });

    /// <summary>
    /// Same as GetForTenantAsync plus IsActive = true, so inactive clients are left out.
    /// </summary>
    public async Task<DravonixApiClientCollection> GetActiveForTenantAsync(
        ITenantContext tenantContext,
        int maxResults = 1000)
        => await GetApiClientsAsync(new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            IsActive = true,
            PageSize = maxResults
        });

    /// <summary>
    /// Adds Scope to the tenant filter. How a scope matches against a client's Scopes list is
    /// decided by ToMongoOdataFilter.
    /// </summary>
    public async Task<DravonixApiClientCollection> GetByScopeForTenantAsync(
        string scope,
        ITenantContext tenantContext,
        int maxResults = 1000)
        => await GetApiClientsAsync(new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            Scope = scope,
            PageSize = maxResults
        });

    /// <summary>
    /// Both ends of the range go into the query unchanged. Whether each bound is inclusive is
    /// decided by ToMongoOdataFilter.
    /// </summary>
    public async Task<DravonixApiClientCollection> GetCreatedWithinRangeForTenantAsync(
        DateTime startDateUtc,
        DateTime endDateUtc,
        ITenantContext tenantContext,
        int maxResults = 1000)
        => await GetApiClientsAsync(new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            CreatedAfterUtc = startDateUtc,
            CreatedBeforeUtc = endDateUtc,
            PageSize = maxResults
        });

    // Application-specific multi-tenant methods (convenience methods)
    public async Task<DravonixApiClientCollection> GetForApplicationAsync(
        ITenantContext tenantContext,
        IApplicationContext applicationContext,
        int maxResults = 1000)
        => await GetApiClientsAsync(new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            PageSize = maxResults
        });

    /// <summary>
    /// Narrows the tenant listing by the application context. OwnerApplicationId is null when the
    /// context has no current application; Namespace comes through unchanged.
    /// </summary>
    public async Task<DravonixApiClientCollection> GetActiveForApplicationAsync(
        ITenantContext tenantContext,
        IApplicationContext applicationContext,
        int maxResults = 1000)
        => await GetApiClientsAsync(new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            IsActive = true,
            PageSize = maxResults
        });

    /// <summary>
    /// Combines the tenant, application, namespace and scope conditions in one query, returning the
    /// first page of up to maxResults.
    /// </summary>
    public async Task<DravonixApiClientCollection> GetByScopeForApplicationAsync(
        string scope,
        ITenantContext tenantContext,
        IApplicationContext applicationContext,
        int maxResults = 1000)
        => await GetApiClientsAsync(new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            Scope = scope,
            PageSize = maxResults
        });

    // API client specific methods (convenience methods)
    public async Task<bool> UpdateStatusAsync(DbObjectId clientId, bool isActive)
        => (await DbCentre.ApiClients
                          .Where(c => c.Id == clientId)
                          .UpdateAsync(u => u.Set(c => c.IsActive, isActive)
                                             .Set(c => c.UpdatedOnUtc, DateTime.UtcNow)))
           .ModifiedCount > 0;

    /// <summary>
    /// Targets the record by its database Id, not its ClientId. Because UpdatedOnUtc is set to the
    /// current time each call, a matched record is modified, so false signals that no record has
    /// this Id.
    /// </summary>
    public async Task<bool> UpdateLastUsedAsync(DbObjectId clientId, DateTime lastUsedUtc)
        => (await DbCentre.ApiClients
                          .Where(c => c.Id == clientId)
                          .UpdateAsync(u => u.Set(c => c.LastUsedOnUtc, lastUsedUtc)
                                             .Set(c => c.UpdatedOnUtc, DateTime.UtcNow)))
           .ModifiedCount > 0;

    /// <summary>
    /// The given list replaces the stored Scopes as a whole. Nothing is merged, so passing an empty
    /// list clears all scopes.
    /// </summary>
    public async Task<bool> UpdateScopesAsync(DbObjectId clientId, List<string> scopes)
        => (await DbCentre.ApiClients
                          .Where(c => c.Id == clientId)
                          .UpdateAsync(u => u.Set(c => c.Scopes, scopes)
                                             .Set(c => c.UpdatedOnUtc, DateTime.UtcNow)))
           .ModifiedCount > 0;

    /// <summary>
    /// Replaces the entire Configuration dictionary in one Set. Keys left out of the argument are
    /// dropped from the stored record.
    /// </summary>
    public async Task<bool> UpdateConfigurationAsync(DbObjectId clientId, Dictionary<string, object> configuration)
        => (await DbCentre.ApiClients
                          .Where(c => c.Id == clientId)
                          .UpdateAsync(u => u.Set(c => c.Configuration, configuration)
                                             .Set(c => c.UpdatedOnUtc, DateTime.UtcNow)))
           .ModifiedCount > 0;

    /// <summary>
    /// All three conditions are evaluated in the database. Returns true only for an active client
    /// whose ClientId and secret hash both match exactly.
    /// </summary>
    public async Task<bool> ValidateCredentialsAsync(string clientId, string clientSecretHash)
        => await DbCentre.ApiClients
                         .Where(c => c.ClientId == clientId
                             && c.ClientSecretHash == clientSecretHash
                             && c.IsActive).CountAsync() > 0;

    /// <summary>
    /// Returns three counts keyed "total", "active" and "inactive" for the current tenant.
    /// </summary>
    public async Task<Dictionary<string, long>> GetClientStatisticsForTenantAsync(ITenantContext tenantContext)
    {
        // Unlike the query-based methods, the tenant id is compared directly against OwnerTenantId
        // rather than converted to a string.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // These are three separate count queries, not one snapshot. A status change between them
        // can make active plus inactive differ from total.
        var stats = new Dictionary<string, long>();

        // Total count
        stats["total"] =
            await DbCentre.ApiClients.Where(c => c.OwnerTenantId == tenantId).CountAsync();

        // Active count
        stats["active"] = await DbCentre.ApiClients.Where(c => c.OwnerTenantId == tenantId
                                                            && c.IsActive)
                                        .CountAsync();

        // Inactive count
        stats["inactive"] = await DbCentre.ApiClients.Where(c => c.OwnerTenantId == tenantId
                                                              && !c.IsActive)
                                          .CountAsync();

        // Every key is always present, with 0 for a tenant that has no clients.
        return stats;
    }

    /// <summary>
    /// Text search within the current tenant, returning one page plus the total number of matches.
    /// </summary>
    public async Task<(DravonixApiClientCollection Clients, long TotalCount)> SearchClientsForTenantAsync(
        string searchTerm,
        ITenantContext tenantContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        // pageNumber is 1-based and PageIndex 0-based. For example, pageNumber 3 with pageSize 50
        // becomes PageIndex 2.
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            SearchTerm = searchTerm,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        // The page is fetched before the total count, using two round trips to the database.
        var collection = await GetApiClientsAsync(query);
        // Reuses the same filter but skips SetQueryOptions, so the count ignores paging. With 120
        // matches, pageSize 50 and pageNumber 3, the page holds up to 20 clients while TotalCount
        // is 120.
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }

    /// <summary>
    /// Sets IsActive on many clients in one update and returns how many records changed.
    /// </summary>
    public async Task<long> BulkUpdateStatusForTenantAsync(
        List<DbObjectId> clientIds,
        bool isActive,
        ITenantContext tenantContext)
    {
        // The Id list is limited to the tenant's own clients, so Ids owned by another tenant match
        // nothing and are left untouched.
        var result = await DbCentre.ApiClients
                                   .Where(c => clientIds.Contains(c.Id)
                                            && c.OwnerTenantId == tenantContext.CurrentTenantId.Value)
                                   .UpdateAsync(u => u.Set(c => c.IsActive, isActive)
                                                      .Set(c => c.UpdatedOnUtc, DateTime.UtcNow));

        // Ids that are not found, or belong to another tenant, are not counted, so the result can
        // be smaller than clientIds.Count.
        return result.ModifiedCount;
    }

    /// <summary>
    /// Lists one page of the tenant's clients along with the tenant's total client count.
    /// </summary>
    public async Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetForTenantPagedAsync(
        ITenantContext tenantContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        // The page comes from the query path, which converts the tenant id to a string.
        var collection = await GetApiClientsAsync(query);
        // The total is counted with a direct tenant condition rather than the query filter. It
        // covers the same set here because the query sets no other condition.
        var totalCount = await DbCentre.ApiClients
                                       .Where(c => c.OwnerTenantId == tenantContext.CurrentTenantId.Value)
                                       .CountAsync();

        // TotalCount lets callers work out the page count; for example, 120 clients at pageSize 50
        // gives 3 pages.
        return (collection, totalCount);
    }

    /// <summary>
    /// Same two-step pattern as the tenant listing, limited to active clients.
    /// </summary>
    public async Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetActiveForTenantPagedAsync(
        ITenantContext tenantContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            IsActive = true,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        var collection = await GetApiClientsAsync(query);
        // The count reuses the query's filter, so it includes IsActive and the total covers active
        // clients only.
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }

    /// <summary>
    /// A paged scope listing. The page and the total come from the same filter, so they describe
    /// the same set of clients.
    /// </summary>
    public async Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetByScopeForTenantPagedAsync(
        string scope,
        ITenantContext tenantContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            Scope = scope,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        var collection = await GetApiClientsAsync(query);
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }

    /// <summary>
    /// A paged creation-date listing, with pageNumber converted to a 0-based PageIndex as in the
    /// other paged methods.
    /// </summary>
    public async Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetCreatedWithinRangeForTenantPagedAsync(
        DateTime startDateUtc, DateTime endDateUtc,
        ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            CreatedAfterUtc = startDateUtc,
            CreatedBeforeUtc = endDateUtc,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        var collection = await GetApiClientsAsync(query);
        // The count ignores paging but keeps both date bounds.
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }

    /// <summary>
    /// A paged listing narrowed by tenant, application and namespace.
    /// </summary>
    public async Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetForApplicationPagedAsync(
        ITenantContext tenantContext,
        IApplicationContext applicationContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        var collection = await GetApiClientsAsync(query);
        // The total includes the application and namespace conditions, not just the tenant.
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }

    /// <summary>
    /// Combines the application scoping with IsActive = true for both the page and the total.
    /// </summary>
    public async Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetActiveForApplicationPagedAsync(
        ITenantContext tenantContext,
        IApplicationContext applicationContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            IsActive = true,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        var collection = await GetApiClientsAsync(query);
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }

    /// <summary>
    /// The most narrowly filtered paged listing: tenant, application, namespace and scope together.
    /// </summary>
    public async Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetByScopeForApplicationPagedAsync(
        string scope,
        ITenantContext tenantContext,
        IApplicationContext applicationContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            Scope = scope,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        var collection = await GetApiClientsAsync(query);
        // The count mirrors every condition of the query except paging.
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }

    /// <summary>
    /// Text search limited to the current application and namespace within the tenant, paged with a
    /// total.
    /// </summary>
    public async Task<(DravonixApiClientCollection Clients, long TotalCount)> SearchClientsForApplicationAsync(
        string searchTerm,
        ITenantContext tenantContext,
        IApplicationContext applicationContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = new ApiClientQuery
        {
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            SearchTerm = searchTerm,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        };

        var collection = await GetApiClientsAsync(query);
        // As in SearchClientsForTenantAsync, the total counts every match while the collection
        // holds one page.
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }

    /// <summary>
    ///     Gets API clients with comprehensive filtering support
    /// </summary>
    /// <param name="query">API client query parameters</param>
    /// <returns>Tuple containing API clients collection and total count</returns>
    public async Task<(DravonixApiClientCollection ApiClients, long TotalCount)> QueryApiClientsAsync(ApiClientQuery query)
    {
        // Runs the caller's query unchanged. Tenant scoping and paging depend entirely on what the
        // caller set.
        var collection = await GetApiClientsAsync(query);
        // A second round trip that counts every record matching the filter, regardless of
        // PageIndex and PageSize.
        var totalCount = await DbCentre.ApiClients.Where(query.ToMongoOdataFilter()).CountAsync();

        return (collection, totalCount);
    }
}
