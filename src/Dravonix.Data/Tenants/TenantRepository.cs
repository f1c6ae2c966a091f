/*
 * Stores and reads tenant records in DbCentre.Tenants, with lookups, filtered lists, counts and
 * single-field updates. Create and full update replace the whole document by Id, and only create
 * inserts. The narrower updates set one field plus UpdatedOnUtc on the documents their filter
 * matches. Unpaged lists go through FetchAsync, which caps the row count and returns newest first.
 * Paged lists go either through QueryTenantsAsync, driven by a TenantQuery and its zero-based
 * PageIndex, or through PageAsync with a one-based page number. Every paged form returns its page
 * together with the count of all documents matching its filter.
 */
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Tenants;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Tenants;

/// <summary>
/// Repository implementation for tenant operations
/// </summary>
public class TenantRepository : DravonixDbRepository, ITenantRepository
{
    public TenantRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig) { }

    /// <summary>
    /// A tenant with an empty Id gets a new one first, so the replace below keys on a real id. With
    /// upsert true, the replace inserts a new tenant or wholly overwrites the stored one with the
    /// same Id. The same instance, now carrying its Id, is returned.
    /// </summary>
    public async Task<DravonixTenant> CreateTenantAsync(DravonixTenant tenant)
    {
        if (tenant.Id.IsNullOrEmpty())
            tenant.Id = DbObjectId.NewId();

        await DbCentre.Tenants.ReplaceAsync(tenant, true);
        return tenant;
    }

    public async Task<DravonixTenant> AddAsync(DravonixTenant entity)
        => await CreateTenantAsync(entity);

    /// <summary>
    /// Stamps UpdatedOnUtc on the passed instance, then replaces the stored document with the same
    /// Id without upsert. An Id not in the collection therefore writes nothing, and the tenant is
    /// returned either way.
    /// </summary>
    public async Task<DravonixTenant> UpdateTenantAsync(DravonixTenant tenant)
    {
        tenant.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.Tenants.ReplaceAsync(tenant, false);
        return tenant;
    }

    public async Task<DravonixTenant> UpdateAsync(DravonixTenant tenant)
        => await UpdateTenantAsync(tenant);

    /// <summary>
    /// True when at least one document with this Id was deleted, false when none matched.
    /// </summary>
    public async Task<bool> DeleteTenantAsync(DbObjectId id)
        => (await DbCentre.Tenants.Where(t => t.Id == id).DeleteAsync()).DeletedCount > 0;

    /// <summary>
    /// Matches on the TenantId string field, not on Id, and returns the first match or null.
    /// </summary>
    public async Task<DravonixTenant?> GetByTenantIdAsync(string tenantId)
        => await DbCentre.Tenants.Where(t => t.TenantId == tenantId).FetchAsync();

    public async Task<DravonixTenant?> GetByContactEmailAsync(string contactEmail)
        => await DbCentre.Tenants.Where(t => t.ContactEmail == contactEmail).FetchAsync();

    public async Task<DravonixTenantCollection> GetActiveTenantsAsync(int maxResults = 1000)
        => await FetchAsync(DbCentre.Tenants.Where(t => t.IsActive), maxResults);

    public async Task<DravonixTenantCollection> GetBySubscriptionPlanAsync(string subscriptionPlan, int maxResults = 1000)
        => await FetchAsync(DbCentre.Tenants.Where(t => t.SubscriptionPlan == subscriptionPlan), maxResults);

    public async Task<DravonixTenantCollection> GetCreatedWithinRangeAsync(DateTime startDateUtc, DateTime endDateUtc,
                                                                          int maxResults = 1000)
        => await FetchAsync(CreatedWithin(startDateUtc, endDateUtc), maxResults);

    /// <summary>
    /// MongoDB's ModifiedCount counts only documents it actually changed. UpdatedOnUtc is set to
    /// the current time, so a matched tenant counts even when IsActive already had the requested
    /// value, and false then means no tenant has this Id. The same holds for the two updates below.
    /// </summary>
    public async Task<bool> UpdateStatusAsync(DbObjectId tenantId, bool isActive)
        => (await DbCentre.Tenants
                          .Where(t => t.Id == tenantId)
                          .UpdateAsync(u => u.Set(t => t.IsActive, isActive)
                                             .Set(t => t.UpdatedOnUtc, DateTime.UtcNow)))
           .ModifiedCount > 0;

    public async Task<bool> UpdateSubscriptionPlanAsync(DbObjectId tenantId, string subscriptionPlan)
        => (await DbCentre.Tenants
                          .Where(t => t.Id == tenantId)
                          .UpdateAsync(u => u.Set(t => t.SubscriptionPlan, subscriptionPlan)
                                             .Set(t => t.UpdatedOnUtc, DateTime.UtcNow)))
           .ModifiedCount > 0;

    public async Task<bool> UpdateConfigurationAsync(DbObjectId tenantId, Dictionary<string, object> configuration)
        => (await DbCentre.Tenants
                          .Where(t => t.Id == tenantId)
                          .UpdateAsync(u => u.Set(t => t.Configuration, configuration)
                                             .Set(t => t.UpdatedOnUtc, DateTime.UtcNow)))
           .ModifiedCount > 0;

    /// <summary>
    /// These are three separate count queries, not one snapshot, so a write between them can make
    /// total differ from active plus inactive.
    /// </summary>
    public async Task<Dictionary<string, long>> GetTenantStatisticsAsync()
        => new()
        {
            ["total"] = await DbCentre.Tenants.CountAsync(),
            ["active"] = await DbCentre.Tenants.Where(t => t.IsActive).CountAsync(),
            ["inactive"] = await DbCentre.Tenants.Where(t => !t.IsActive).CountAsync()
        };

    /// <summary>
    /// pageNumber is one-based and becomes the zero-based PageIndex: page 1 is index 0, page 3 is
    /// index 2.
    /// </summary>
    public async Task<(DravonixTenantCollection Tenants, long TotalCount)> SearchTenantsAsync(
        string searchTerm, int pageNumber = 1, int pageSize = 50)
        => await QueryTenantsAsync(new TenantQuery
        {
            SearchTerm = searchTerm,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        });

    /// <summary>
    /// Matches every tenant whose Id is in the list. A duplicate id still touches its tenant once,
    /// and an empty list touches none and returns 0.
    /// </summary>
    public async Task<long> BulkUpdateStatusAsync(List<DbObjectId> tenantIds, bool isActive)
        => (await DbCentre.Tenants
                          .Where(t => tenantIds.Contains(t.Id))
                          .UpdateAsync(u => u.Set(t => t.IsActive, isActive)
                                             .Set(t => t.UpdatedOnUtc, DateTime.UtcNow)))
           .ModifiedCount;

    /// <summary>
    /// Strictly before asOfUtc: a subscription expiring exactly at asOfUtc is not yet counted as
    /// expired.
    /// </summary>
    public async Task<DravonixTenantCollection> GetExpiredSubscriptionsAsync(DateTime asOfUtc, int maxResults = 1000)
        => await FetchAsync(ExpiredAsOf(asOfUtc), maxResults);

    public async Task<(DravonixTenantCollection Tenants, long TotalCount)> GetActiveTenantsPagedAsync(
        int pageNumber = 1, int pageSize = 50)
        => await QueryTenantsAsync(new TenantQuery { IsActive = true, PageIndex = pageNumber - 1, PageSize = pageSize });

    public async Task<(DravonixTenantCollection Tenants, long TotalCount)> GetBySubscriptionPlanPagedAsync(
        string subscriptionPlan, int pageNumber = 1, int pageSize = 50)
        => await QueryTenantsAsync(new TenantQuery
        {
            SubscriptionPlan = subscriptionPlan,
            PageIndex = pageNumber - 1,
            PageSize = pageSize
        });

    /// <summary>
    /// Unlike the two paged forms above, this one and the next go through PageAsync. PageAsync
    /// always sorts newest first and takes the one-based page number directly.
    /// </summary>
    public async Task<(DravonixTenantCollection Tenants, long TotalCount)> GetCreatedWithinRangePagedAsync(
        DateTime startDateUtc, DateTime endDateUtc, int pageNumber = 1, int pageSize = 50)
        => await PageAsync(CreatedWithin(startDateUtc, endDateUtc), pageNumber, pageSize);

    public async Task<(DravonixTenantCollection Tenants, long TotalCount)> GetExpiredSubscriptionsPagedAsync(
        DateTime asOfUtc, int pageNumber = 1, int pageSize = 50)
        => await PageAsync(ExpiredAsOf(asOfUtc), pageNumber, pageSize);

    /// <summary>
    /// Each supplied criterion adds a condition that must also hold. A null IsActive, or an empty
    /// plan or search term, adds none, so an empty query matches all tenants.
    /// </summary>
    public async Task<(DravonixTenantCollection Tenants, long TotalCount)> QueryTenantsAsync(TenantQuery query)
    {
        IMongoQuery<DravonixTenant> tenants = DbCentre.Tenants;

        if (query.IsActive.HasValue)
            tenants = tenants.Where(t => t.IsActive == query.IsActive.Value);

        if (!string.IsNullOrEmpty(query.SubscriptionPlan))
            tenants = tenants.Where(t => t.SubscriptionPlan == query.SubscriptionPlan);

        if (!string.IsNullOrEmpty(query.SearchTerm))
        {
            // Escaping makes the term match literally, so in "acme.io" the dot matches only a dot,
            // and the i option ignores case. The filter matches when either Name or ContactEmail
            // contains the term.
            var pattern = new BsonRegularExpression(Regex.Escape(query.SearchTerm), "i");
            tenants = tenants.Where(Builders<DravonixTenant>.Filter.Regex(t => t.Name, pattern)
                                    | Builders<DravonixTenant>.Filter.Regex(t => t.ContactEmail, pattern));
        }

        // Sorts by the query's SortBy, falling back to CreatedOnUtc when it names none.
        var collection = await tenants.SetQueryOptions(query, nameof(DravonixTenant.CreatedOnUtc))
                                      .ToOEliteCollectionAsync<DravonixTenantCollection>();
        // Counted on the filtered query before paging was applied, so TotalCount is the number of
        // all matches, not of this page. It is a second round trip after the fetch.
        return (collection, await tenants.CountAsync());
    }

    /// <summary>
    /// Both ends are inclusive: a tenant created exactly at startDateUtc or at endDateUtc is
    /// included.
    /// </summary>
    private IMongoQuery<DravonixTenant> CreatedWithin(DateTime startDateUtc, DateTime endDateUtc)
        => DbCentre.Tenants.Where(t => t.CreatedOnUtc >= startDateUtc && t.CreatedOnUtc <= endDateUtc);

    private IMongoQuery<DravonixTenant> ExpiredAsOf(DateTime asOfUtc)
        => DbCentre.Tenants.Where(t => t.SubscriptionExpiryUtc < asOfUtc);

    /// <summary>
    /// Sorting newest first before Take means that when more tenants match than maxResults, the
    /// most recently created ones are kept.
    /// </summary>
    private static async Task<DravonixTenantCollection> FetchAsync(IMongoQuery<DravonixTenant> query, int maxResults)
    {
        // Guard against unbounded queries
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // For example, with 1,500 matches and maxResults of 1,000, the 1,000 newest come back,
        // provided AbsoluteMaxLimit is not below 1,000.
        return await query.OrderByDescending(t => t.CreatedOnUtc)
                          .Take(maxResults)
                          .FetchAsync<DravonixTenant, DravonixTenantCollection>();
    }

    private static async Task<(DravonixTenantCollection Tenants, long TotalCount)> PageAsync(
        IMongoQuery<DravonixTenant> query, int pageNumber, int pageSize)
    {
        // Skips (pageNumber - 1) * pageSize after sorting newest first: page 3 of size 20 skips 40
        // and returns matches 41 to 60.
        var tenants = await query.OrderByDescending(t => t.CreatedOnUtc)
                                 .Skip((pageNumber - 1) * pageSize)
                                 .Take(pageSize)
                                 .FetchAsync<DravonixTenant, DravonixTenantCollection>();
        // Counted on the unpaged query, so TotalCount covers every match of the filter.
        return (tenants, await query.CountAsync());
    }
}
