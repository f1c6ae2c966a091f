/*
 * Stores and queries status page records in the StatusPages collection of the database centre
 * passed to the base repository. Writes go through ReplaceAsync: AddAsync assigns an id when one
 * is missing and passes true, while UpdateAsync and UpdateLastUpdatedAsync stamp UpdatedOnUtc and
 * pass false. Tenant-scoped reads take the tenant id from an ITenantContext, throw when it is
 * null, and lower maxResults to QueryLimits.AbsoluteMaxLimit. Lookups by slug or custom domain
 * have no tenant filter and match only pages with IsPublic set.
 */
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Monitoring;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Monitoring;

public class StatusPageRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : DravonixDbRepository(dbCentre, appConfig),
    IStatusPageRepository
{
    public async Task<StatusPage?> GetByIdAsync(DbObjectId id)
    {
        return await DbCentre.StatusPages.Where(s => s.Id == id).FetchAsync();
    }

    public async Task<StatusPage> AddAsync(StatusPage entity)
    {
        // An id is generated only when the entity arrives without one, so a caller-supplied id is
        // kept and the returned entity always has an id.
        if (entity.Id.IsNullOrEmpty())
        {
            entity.Id = DbObjectId.NewId();
        }

        await DbCentre.StatusPages.ReplaceAsync(entity, true);
        return entity;
    }

    public async Task<StatusPage> UpdateAsync(StatusPage entity)
    {
        // The timestamp is set before the write so the stored record carries it, and the caller's
        // instance is returned with the same value.
        entity.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.StatusPages.ReplaceAsync(entity, false);
        return entity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.StatusPages
            .Where(s => s.Id == id)
            .DeleteAsync();
        // False means no record matched the id.
        return result.DeletedCount > 0;
    }

    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        var count = await DbCentre.StatusPages
            .Where(s => s.Id == id)
            .CountAsync();
        return count > 0;
    }

    public async Task<long> CountAsync()
    {
        return await DbCentre.StatusPages.CountAsync();
    }

    public async Task<(StatusPageCollection Items, long TotalCount)> GetPagedAsync(
        System.Linq.Expressions.Expression<Func<StatusPage, bool>>? filter = null,
        Func<IQueryable<StatusPage>, IOrderedQueryable<StatusPage>>? orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        // Get total count with filter
        var query = DbCentre.StatusPages;
        // The filter is applied before counting so TotalCount counts only matching records, not
        // the whole collection.
        if (filter != null)
        {
            query = query.Where(filter);
        }

        // The count ignores paging. Items then skip (pageNumber - 1) * pageSize records, so page 3
        // with size 50 skips 100 and takes up to 50. Without orderBy the newest CreatedOnUtc comes
        // first.
        var totalCount = await query.CountAsync();

        // Fetch paginated data
        var items = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(s => s.CreatedOnUtc))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<StatusPage, StatusPageCollection>();

        return (items, totalCount);
    }

    /// <summary>
    /// Returns up to maxResults pages owned by the current tenant, in no explicit order.
    /// </summary>
    public async Task<StatusPageCollection> GetStatusPagesForTenantAsync(
        ITenantContext tenantContext,
        int maxResults = 100)
    {
        var tenantId = tenantContext.CurrentTenantId;
        // Throws instead of running the query without a tenant filter.
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Cap at maximum allowed
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;

        // Query only if belongs to current tenant
        var result = await DbCentre.StatusPages
            .Where(s => s.OwnerTenantId == tenantId.Value)
            .Take(maxResults)
            .FetchAsync<StatusPage, StatusPageCollection>();

        return result;
    }

    public async Task<StatusPage?> GetBySlugAsync(string slug)
    {
        // A matching slug on a page that is not public yields null.
        return await DbCentre.StatusPages.Where(s => s.Slug == slug && s.IsPublic).FetchAsync();
    }

    /// <summary>
    /// Same tenant check and cap as the method above, but only IsPublic pages, ordered newest
    /// first.
    /// </summary>
    public async Task<StatusPageCollection> GetPublishedPagesAsync(
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId;
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Cap at maximum allowed
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;

        // Query only if: published AND belongs to current tenant, newest first
        var result = await DbCentre.StatusPages
            .Where(s => s.IsPublic && s.OwnerTenantId == tenantId.Value)
            .OrderByDescending(s => s.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<StatusPage, StatusPageCollection>();

        return result;
    }

    public async Task<StatusPageCollection> SearchPagesAsync(
        string searchTerm,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId;
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Cap at maximum allowed
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;

        // The text search runs in memory. Only the first AbsoluteMaxLimit pages fetched for the
        // tenant are searched, whatever maxResults is.
        var allPages = await DbCentre.StatusPages
            .Where(s => s.OwnerTenantId == tenantId.Value)
            .Take(QueryLimits.AbsoluteMaxLimit)
            .FetchAsync<StatusPage, StatusPageCollection>();

        // Case-insensitive substring match on Title, Description or Slug, with null fields
        // skipped. For example, "api" matches the title "Public API". Results are sorted newest
        // first and then cut to maxResults.
        var filtered = allPages
            .Where(s =>
                (s.Title != null && s.Title.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) ||
                (s.Description != null && s.Description.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) ||
                (s.Slug != null && s.Slug.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(s => s.CreatedOnUtc)
            .Take(maxResults)
            .ToList();

        var result = new StatusPageCollection();
        result.AddRange(filtered);
        return result;
    }

    public async Task<StatusPage?> GetByDomainAsync(string domain)
    {
        // As with slugs, a custom domain on a page that is not public yields null.
        return await DbCentre.StatusPages.Where(s => s.CustomDomain == domain && s.IsPublic).FetchAsync();
    }

    public async Task<bool> UpdateLastUpdatedAsync(DbObjectId statusPageId, DateTime lastUpdated)
    {
        // Reads the record, changes it and replaces it. An unknown id returns false without
        // writing. lastUpdated is stored as given, while UpdatedOnUtc is set to the current UTC
        // time.
        var statusPage = await DbCentre.StatusPages.Where(s => s.Id == statusPageId).FetchAsync();
        if (statusPage == null) return false;

        statusPage.LastUpdatedUtc = lastUpdated;
        statusPage.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.StatusPages.ReplaceAsync(statusPage, false);
        return true;
    }
}
