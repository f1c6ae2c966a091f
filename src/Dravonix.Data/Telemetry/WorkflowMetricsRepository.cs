/*
 * Stores and reads workflow metrics records through the WorkflowMetrics query on the shared
 * DbCentre. It provides id-based create, read, update, delete and count operations, plus a
 * filtered, paged listing. The metrics-specific reads are scoped to the caller's tenant and throw
 * if the tenant context has no current tenant. Reads that take a result cap are clamped to
 * QueryLimits.AbsoluteMaxLimit, and an age-based cleanup deletes old records in bounded batches.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Driver;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Telemetry;
using OElite;
using Dravonix.Common.Infrastructure;
using OElite.Restme.MongoDb;
using System.Linq.Expressions;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Telemetry;

/// <summary>
/// Passes its primary-constructor arguments to DravonixDbRepository, which supplies the DbCentre
/// used by every method here.
/// </summary>
public class WorkflowMetricsRepository(
    DravonixDbCentre dbCentre,
    DravonixAppConfig appConfig)
    : DravonixDbRepository(dbCentre, appConfig), IWorkflowMetricsRepository
{

    public async Task<WorkflowMetrics?> GetByIdAsync(DbObjectId id)
    {
        return await DbCentre.WorkflowMetrics
            .Where(m => m.Id == id)
            .FetchAsync()
            ;
    }

    public async Task<WorkflowMetrics> AddAsync(WorkflowMetrics entity)
    {
        // A caller-supplied Id is kept, and a new one is generated only when it is null or empty,
        // so the returned entity always carries the stored Id.
        if (entity.Id.IsNullOrEmpty())
            entity.Id = DbObjectId.NewId();

        // AddAsync passes true to ReplaceAsync and UpdateAsync passes false; apart from the Id and
        // timestamp handling, that flag is the only difference between the two writes.
        await DbCentre.WorkflowMetrics.ReplaceAsync(entity, true);
        return entity;
    }

    public async Task<WorkflowMetrics> UpdateAsync(WorkflowMetrics entity)
    {   
        // The timestamp is set on the caller's object before the write, so both the stored record
        // and the returned entity carry it; AddAsync does not set this field.
        entity.UpdatedOnUtc = DateTime.UtcNow;     
        await DbCentre.WorkflowMetrics.ReplaceAsync(entity, false);
        return entity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.WorkflowMetrics
            .Where(m => m.Id == id)            
            .DeleteAsync();

        // Returns false when no record matched the id, rather than throwing.
        return result.DeletedCount > 0;
    }

    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        var count = await DbCentre.WorkflowMetrics
            .Where(m => m.Id == id)
            .CountAsync();

        return count > 0;
    }

    public async Task<long> CountAsync()
    {
        return await DbCentre.WorkflowMetrics.CountAsync();
    }

    public async Task<(WorkflowMetricsCollection, long)> GetPagedAsync(
        Expression<Func<WorkflowMetrics, bool>>? filter = null,
        Func<IQueryable<WorkflowMetrics>, IOrderedQueryable<WorkflowMetrics>>? orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        IMongoQuery<WorkflowMetrics> query = DbCentre.WorkflowMetrics;
        if (filter != null)
            query = query.Where(filter);

        // The total is counted on the filtered query before Skip and Take, so it reports all
        // matches, not just the size of this page.
        var totalCount = await query.CountAsync();

        // Without an orderBy, the newest Timestamp comes first. Pages are 1-based: with pageNumber
        // 3 and pageSize 50, the query skips 100 records and returns records 101 to 150.
        var items = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(m => m.Timestamp))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<WorkflowMetrics, WorkflowMetricsCollection>();

        return (items, totalCount);
    }
    #region Metrics-Specific Operations

    /// <summary>
    /// Gets the most recent metrics for a specific workflow
    /// </summary>
    public async Task<WorkflowMetricsCollection> GetMetricsForWorkflowAsync(
        DbObjectId workflowId,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        if (tenantContext.CurrentTenantId is null) 
            throw new InvalidOperationException("Tenant context not set");
        // Only values above the limit are lowered; smaller caps are used as given.
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit; // Safety limit

        return await DbCentre.WorkflowMetrics
            .Where(m => 
                m.WorkflowId == workflowId && 
                m.TenantId == tenantContext.CurrentTenantId.Value
            )
            .OrderByDescending(m => m.Timestamp)
            .Take(maxResults)
            .FetchAsync<WorkflowMetrics, WorkflowMetricsCollection>();
    }

    /// <summary>
    /// Gets metrics for all workflows of the current tenant within a time range
    /// </summary>
    public async Task<WorkflowMetricsCollection> GetMetricsAsync(
        DateTime fromDate,
        DateTime toDate,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        if (tenantContext.CurrentTenantId is null)
            throw new InvalidOperationException("Tenant context not set");
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit; // Safety limit

        return await DbCentre.WorkflowMetrics
            .Where(m => 
                m.Timestamp >= fromDate && 
                m.Timestamp <= toDate &&
                m.TenantId == tenantContext.CurrentTenantId.Value
            )
            .OrderByDescending(m => m.Timestamp)
            .Take(maxResults)
            .FetchAsync<WorkflowMetrics, WorkflowMetricsCollection>();        
    }

    /// <summary>
    /// Gets the most recent metrics for a workflow
    /// </summary>
    public async Task<WorkflowMetrics?> GetLatestMetricsAsync(
        DbObjectId workflowId,
        ITenantContext tenantContext)
    {
        if (tenantContext.CurrentTenantId is null) 
            throw new InvalidOperationException("Tenant context not set");
        
        // Sorting newest-first and fetching a single item yields the most recent record, or null
        // if the workflow has none for this tenant.
        return await DbCentre.WorkflowMetrics
            .Where(m => 
                m.WorkflowId == workflowId && 
                m.TenantId == tenantContext.CurrentTenantId.Value
            )
            .OrderByDescending(m => m.Timestamp)
            .FetchAsync();
    }

    /// <summary>
    /// Gets aggregated metrics for a workflow
    /// </summary>
    public async Task<WorkflowMetricsCollection> GetAggregatedMetricsAsync(
        DbObjectId workflowId,
        DateTime fromDate,
        DateTime toDate,
        ITenantContext tenantContext,
        int timeWindowSeconds = 300) // 5 minute default
    {
        if (tenantContext.CurrentTenantId is null)
            throw new InvalidOperationException("Tenant context not set");
        
        // Only rows whose TimeWindowSeconds equals the argument exactly are matched, so 300-second
        // rollups and 60-second rollups never mix. This query applies no result cap.
        return await DbCentre.WorkflowMetrics
            .Where(m =>
                m.WorkflowId == workflowId &&
                m.Timestamp >= fromDate &&
                m.Timestamp <= toDate &&
                m.TimeWindowSeconds == timeWindowSeconds &&
                m.TenantId == tenantContext.CurrentTenantId.Value
            )
            .OrderByDescending(m => m.Timestamp)
            .FetchAsync<WorkflowMetrics, WorkflowMetricsCollection>()
            ;
    }

    /// <summary>
    /// Deletes old metrics (for cleanup/retention policy)
    /// </summary>
    public async Task<long> CleanupOldMetricsAsync(DateTime olderThanUtc, int maxResults = 10000)
    {
        // A single call deletes at most the clamped maxResults records, so a large backlog needs
        // repeated calls until one returns 0.
        if (maxResults > QueryLimits.AbsoluteMaxLimit) 
            maxResults = QueryLimits.AbsoluteMaxLimit; // Safety limit
        // There is no tenant filter here, so old records of every tenant are eligible. The cutoff
        // is strict, and no ordering is applied, so which records make up the batch is not
        // specified.
        var records = await DbCentre.WorkflowMetrics
            .Where(m => m.Timestamp < olderThanUtc)
            .Take(maxResults)
            .FetchAsync<WorkflowMetrics, WorkflowMetricsCollection>()
            ;
        long totalDeleted = 0;
        foreach (var metric in records)
        {
            // Records are deleted one at a time by Id. A record that has already gone by this
            // point deletes nothing and is not counted, so the result can be smaller than the
            // batch.
            var result = await DbCentre.WorkflowMetrics
                .Where(m => m.Id == metric.Id)
                .DeleteAsync();
            if (result.DeletedCount > 0)
                totalDeleted++;
        }
        return totalDeleted;
    }
    #endregion
}
