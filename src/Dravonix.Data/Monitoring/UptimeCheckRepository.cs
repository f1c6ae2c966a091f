/*
 * Stores and reads uptime check results in the MongoDB collection reached through DbCentre. Writes
 * go through an upsert that assigns an id when one is missing. The monitor-scoped reads need a
 * tenant id from the caller's ITenantContext, filter on OwnerTenantId, sort newest first by
 * CheckedAtUtc and cap result counts at QueryLimits.AbsoluteMaxLimit. GetByIdAsync, GetPagedAsync
 * and the cleanup method add no tenant condition of their own. Cleanup fetches a capped batch of
 * old results and deletes them one by one by id.
 */
using Dravonix.Common.Interfaces;
using Dravonix.Common.Monitoring;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// MongoDB repository for UptimeCheckResult persistence with tenant isolation.
/// </summary>
public class UptimeCheckRepository(
    DravonixDbCentre dbCentre,
    Common.Infrastructure.DravonixAppConfig appConfig)
    : DravonixDbRepository(dbCentre, appConfig), IUptimeCheckRepository
{
    #region Core CRUD Methods

    /// <summary>
    /// Get a check result by ID.
    /// </summary>
    public async Task<UptimeCheckResult?> GetByIdAsync(OElite.DbObjectId id)
    {
        // Matches on Id alone; no tenant condition is applied here.
        return await this.DbCentre.UptimeCheckResults
            .Where(c => c.Id == id)
            .FetchAsync();
    }

    /// <summary>
    /// Add a new check result.
    /// </summary>
    public async Task<UptimeCheckResult> AddAsync(UptimeCheckResult entity)
    {
        // The id is set on the entity before the write, so the returned entity carries the same id
        // that was stored.
        if (entity.Id.IsNullOrEmpty())
        {
            entity.Id = OElite.DbObjectId.NewId();
        }
        
        // With upsert true, a document with no matching id is inserted and an existing one is
        // replaced whole, so calling AddAsync with an existing id overwrites that document.
        await this.DbCentre.UptimeCheckResults.ReplaceAsync(entity, upsert: true);
        return entity;
    }

    #endregion

    #region Domain-Specific Methods

    /// <summary>
    /// Get paged check results with optional filtering, newest first.
    /// </summary>
    public async Task<(List<UptimeCheckResult> Results, long TotalCount)> GetPagedAsync(
        System.Linq.Expressions.Expression<Func<UptimeCheckResult, bool>>? filter = null,
        Func<IQueryable<UptimeCheckResult>, IOrderedQueryable<UptimeCheckResult>>? orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        OElite.Restme.MongoDb.IMongoQuery<UptimeCheckResult> query = this.DbCentre.UptimeCheckResults;

        if (filter != null)
        {
            query = query.Where(filter);
        }

        // The count is taken after filtering but before paging, so TotalCount is every match, not
        // just the page.
        var totalCount = await query.CountAsync();

        // With no orderBy supplied, results come newest check first.
        var orderedResults = orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(c => c.CheckedAtUtc);
        // Skip is derived from the page number; for example, pageNumber 3 with pageSize 50 skips
        // 100 rows and returns rows 101 to 150.
        var results = await orderedResults
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<UptimeCheckResult, UptimeCheckResultCollection>();

        return (results, totalCount);
    }

    /// <summary>
    /// Get recent check results for a monitor.
    /// </summary>
    public async Task<UptimeCheckResultCollection> GetRecentChecksForMonitorAsync(
        OElite.DbObjectId monitorId,
        ITenantContext tenantContext,
        int maxResults = 100)
    {
        // Throws before any query runs, so no result is ever read without a tenant filter.
        if (!tenantContext.CurrentTenantId.HasValue)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Only the upper bound is clamped; a request above the limit silently returns at most
        // AbsoluteMaxLimit rows.
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
        {
            maxResults = QueryLimits.AbsoluteMaxLimit;
        }

        var results = await this.DbCentre.UptimeCheckResults
            .Where(c => c.MonitorId == monitorId &&
                       c.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .OrderByDescending(c => c.CheckedAtUtc)
            .Take(maxResults)
            .FetchAsync<UptimeCheckResult, UptimeCheckResultCollection>();

        return results;
    }

    /// <summary>
    /// Get check results within a date range with tenant isolation.
    /// </summary>
    public async Task<UptimeCheckResultCollection> GetCheckResultsAsync(
        OElite.DbObjectId monitorId,
        DateTime fromDate,
        DateTime toDate,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        if (!tenantContext.CurrentTenantId.HasValue)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        if (maxResults > QueryLimits.AbsoluteMaxLimit)
        {
            maxResults = QueryLimits.AbsoluteMaxLimit;
        }

        // Both ends of the range are inclusive, and the DateTime values are compared as given,
        // without any conversion to UTC.
        var results = await this.DbCentre.UptimeCheckResults
            .Where(c => c.MonitorId == monitorId &&
                       c.CheckedAtUtc >= fromDate &&
                       c.CheckedAtUtc <= toDate &&
                       c.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .OrderByDescending(c => c.CheckedAtUtc)
            .Take(maxResults)
            .FetchAsync<UptimeCheckResult, UptimeCheckResultCollection>();

        return results;
    }

    /// <summary>
    /// Get the latest check result for a monitor with tenant isolation.
    /// </summary>
    public async Task<UptimeCheckResult?> GetLatestCheckResultAsync(
        OElite.DbObjectId monitorId,
        ITenantContext tenantContext)
    {
        if (!tenantContext.CurrentTenantId.HasValue)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Because the query is sorted newest first, the single fetched row is the most recent
        // check for this monitor and tenant.
        var result = await this.DbCentre.UptimeCheckResults
            .Where(c => c.MonitorId == monitorId &&
                       c.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .OrderByDescending(c => c.CheckedAtUtc)
            .FetchAsync();

        return result;
    }

    /// <summary>
    /// Delete old check results beyond retention period.
    /// </summary>
    public async Task<long> CleanupOldCheckResultsAsync(DateTime olderThanUtc, int maxResults = 10000)
    {
        // Because of this cap, one call deletes at most AbsoluteMaxLimit rows, and a larger
        // backlog needs more calls.
        if (maxResults > QueryLimits.AbsoluteMaxLimit) { maxResults = QueryLimits.AbsoluteMaxLimit; }
        long deletedCount = 0;
        // The cutoff is strict and there is no ordering, so which old rows fall into a capped
        // batch is not fixed.
        var oldResults = await this.DbCentre.UptimeCheckResults
            .Where(c => c.CheckedAtUtc < olderThanUtc)
            .Take(maxResults)
            .FetchAsync<UptimeCheckResult, UptimeCheckResultCollection>();
        foreach (var result in oldResults)
        {
            // Each row is deleted in its own round trip, and only confirmed deletions are counted,
            // so a row already removed elsewhere adds nothing.
            var deleteResult = await this.DbCentre.UptimeCheckResults
                .Where(c => c.Id == result.Id)
                .DeleteAsync();
            if (deleteResult.DeletedCount > 0) { deletedCount++; }
        }
        return deletedCount;
    }

    #endregion
}
