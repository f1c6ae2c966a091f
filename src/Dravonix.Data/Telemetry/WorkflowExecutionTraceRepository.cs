/*
 * Stores and queries workflow execution trace documents in the MongoDB collection exposed by
 * DbCentre. Single-record operations by Id and the plain count act on every tenant's traces. Most
 * other reads first take the tenant from ITenantContext, throw InvalidOperationException when none
 * is set, and filter on it. List queries return newest first by CreatedOnUtc, and most cap their
 * size at QueryLimits.AbsoluteMaxLimit. CleanupOldTracesAsync ignores tenants, fetching a batch of
 * old traces and deleting them one by one.
 */
using MongoDB.Driver;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Telemetry;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;
using OElite;
using OElite.Restme.MongoDb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dravonix.Data.Telemetry;

/// <summary>
///  Data layer implementation for WorkflowExecutionTraceRepository using MongoDB
/// </summary>
public class WorkflowExecutionTraceRepository : DravonixDbRepository, IWorkflowExecutionTraceRepository
{
    public WorkflowExecutionTraceRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
        : base(dbCentre, appConfig)
    {
    }

    public async Task<WorkflowExecutionTrace> GetByIdAsync(DbObjectId id)
    {
        return await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.Id == id)
            .FetchAsync();
    }

    public async Task<WorkflowExecutionTrace> AddAsync(WorkflowExecutionTrace entity)
    {
        // An Id supplied by the caller is kept; a new one is generated only when it is missing,
        // and the same instance is returned with its Id filled in.
        if (entity.Id.IsNullOrEmpty())
        {
            entity.Id = OElite.DbObjectId.NewId();
        }
        await this.DbCentre.WorkflowExecutionTraces.ReplaceAsync(entity, true);
        return entity;
    }

    public async Task<WorkflowExecutionTrace> UpdateAsync(WorkflowExecutionTrace entity)
    {
        // The timestamp is set before the write, so the stored document and the returned entity
        // carry the same value; AddAsync does not set this field.
        entity.UpdatedOnUtc = DateTime.UtcNow;
        await this.DbCentre.WorkflowExecutionTraces.ReplaceAsync(entity, false);
        return entity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.Id == id)
            .DeleteAsync();
        // Returns false when no document had this Id, so callers can tell a missing trace from a
        // successful delete.
        return result.DeletedCount > 0;
    }

    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        var count = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.Id == id)
            .CountAsync();
        return count > 0;
    }

    public async Task<long> CountAsync()
    {
        // Counts traces across all tenants with no filter.
        return await this.DbCentre.WorkflowExecutionTraces.CountAsync();
    }

    public async Task<WorkflowExecutionTraceCollection> GetPagedAsync(
        ITenantContext tenantContext, 
        int pageNumber = 1, 
        int pageSize = 50)
    {
        // The tenant check runs before any query, so a missing tenant never reaches the database.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        var totalCount = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.TenantId == tenantId)
            .CountAsync();
            
        // The skip is derived from a 1-based page number, e.g. pageNumber 3 with pageSize 50 skips
        // 100 and returns the 101st to 150th newest traces.
        var traces = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.TenantId == tenantId)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<WorkflowExecutionTrace, WorkflowExecutionTraceCollection>(false);
            
        // The total comes from the separate count query, so it covers all of the tenant's traces
        // rather than this page, and it is narrowed from long to int.
        traces.TotalRecordsCount = (int)totalCount;
        return traces;
    }

    public async Task<WorkflowExecutionTraceCollection> GetTracesForWorkflowAsync(
        DbObjectId workflowId, 
        ITenantContext tenantContext, 
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        // Only the upper bound is enforced: a larger request is lowered to the limit and smaller
        // values pass unchanged.
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;
        
        var traces = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.WorkflowInfo.WorkflowId == workflowId && t.TenantId == tenantId)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<WorkflowExecutionTrace, WorkflowExecutionTraceCollection>(false);
            
        return traces;
    }

    public async Task<WorkflowExecutionTrace> GetByTraceIdAsync(string traceId, ITenantContext tenantContext)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        
        // The tenant filter means a TraceId that exists only under another tenant yields no result
        // here.
        var trace = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.TraceId == traceId && t.TenantId == tenantId)
            .FetchAsync();
            
        return trace;
    }

    public async Task<WorkflowExecutionTraceCollection> GetTracesAsync(
        DateTime fromDate, 
        DateTime toDate, 
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;
        
        // Both ends of the range are inclusive, so a trace created exactly at fromDate or toDate
        // is returned.
        var traces = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.CreatedOnUtc >= fromDate && t.CreatedOnUtc <= toDate && t.TenantId == tenantId)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<WorkflowExecutionTrace, WorkflowExecutionTraceCollection>(false);
            
        return traces;
    }

    public async Task<WorkflowExecutionTraceCollection> GetActiveTracesAsync(ITenantContext tenantContext, int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;
        
        // Active means a status of Running; traces in any other status are left out.
        var traces = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.ExecutionInfo.Status == WorkflowExecutionResult.Running && t.TenantId == tenantId)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<WorkflowExecutionTrace, WorkflowExecutionTraceCollection>(false);
            
        return traces;
    }

    public async Task<long> CleanupOldTracesAsync(DateTime olderThanUtc, int maxResults = 10000)
    {
        // Each call removes at most one batch, so older traces beyond maxResults stay in the
        // collection until a later call.
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;
        
        // No ordering is applied, so this code does not decide which of the old traces fall into
        // the batch.
        var tracesToDelete = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => t.CreatedOnUtc < olderThanUtc)
            .Take(maxResults)
            .FetchAsync<WorkflowExecutionTrace, WorkflowExecutionTraceCollection>(false);
            
        var deletedCount = 0L;
        foreach (var trace in tracesToDelete)
        {
            // Each trace is deleted by its own Id; a trace already gone by then reports
            // DeletedCount 0 and is not counted, so the result can be lower than the number
            // fetched.
            var result = await this.DbCentre.WorkflowExecutionTraces
                .Where(t => t.Id == trace.Id)
                .DeleteAsync();
            if (result.DeletedCount > 0)
            {
                deletedCount++;
            }
        }
        
        return deletedCount;
    }

    public async Task<WorkflowExecutionTraceCollection> GetTracesForWorkflowAndExecutionAsync(
        DbObjectId workflowId, 
        string executionId, 
        ITenantContext tenantContext)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        
        // The executionId argument is compared with TraceId, and the result is capped at a fixed
        // 1000 rather than a caller-supplied limit.
        var traces = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => 
                t.WorkflowInfo.WorkflowId == workflowId && 
                t.TraceId == executionId && 
                t.TenantId == tenantId)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(1000)
            .FetchAsync<WorkflowExecutionTrace, WorkflowExecutionTraceCollection>(false);
            
        return traces;
    }

    public async Task<WorkflowExecutionTraceCollection> GetTracesForWorkflowWithStatusAsync(
        DbObjectId workflowId, 
        WorkflowExecutionResult status, 
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;
        
        // All three conditions must hold, so a trace for this workflow in another status or under
        // another tenant is excluded.
        var traces = await this.DbCentre.WorkflowExecutionTraces
            .Where(t => 
                t.WorkflowInfo.WorkflowId == workflowId && 
                t.ExecutionInfo.Status == status && 
                t.TenantId == tenantId)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<WorkflowExecutionTrace, WorkflowExecutionTraceCollection>(false);
            
        return traces;
    }
}
