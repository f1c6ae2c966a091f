/*
 * Stores and reads workflow records in the Workflows collection on DbCentre, which comes from the
 * base repository. Single-record operations match on Id or on WorkflowId. Each paged method builds
 * one filtered query, counts its matches, then runs the same query again with skip and take, and
 * writes the count onto the returned collection. GetByStatusAsync passes its work to
 * QueryWorkflowsAsync, while GetPagedAsync and GetActiveWorkflowsAsync build their own
 * tenant-scoped queries ordered newest first.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using OElite;
using OElite.Data;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Workflows;
using Dravonix.Common.Workflows.Enums;
using Dravonix.Data.Interfaces;
using Dravonix.Data.Tenants;

namespace Dravonix.Data.Workflows
{
    public class WorkflowRepository : DravonixDbRepository, IWorkflowRepository
    {
        public WorkflowRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
            : base(dbCentre, appConfig)
        {
        }

        public async Task<DravonixWorkflow> GetByIdAsync(DbObjectId id)
        {
            return await DbCentre.Workflows
                .Where(w => w.Id == id)
                .FetchAsync();
        }

        public async Task<DravonixWorkflow> AddAsync(DravonixWorkflow entity)
        {
            // A fresh id is made only when none is set, so an id already on the entity is kept and
            // returned to the caller.
            if (entity.Id.IsNullOrEmpty())
                entity.Id = DbObjectId.NewId();
            await DbCentre.Workflows.ReplaceAsync(entity, true);
            return entity;
        }

        public async Task<DravonixWorkflow> UpdateAsync(DravonixWorkflow entity)
        {
            // UpdatedOnUtc is stamped before the write, so the stored document carries the time of
            // this save; CreatedOnUtc is left as the caller supplied it.
            entity.UpdatedOnUtc = DateTime.UtcNow;
            await DbCentre.Workflows.ReplaceAsync(entity, false);
            return entity;
        }

        public async Task<bool> DeleteAsync(DbObjectId id)
        {
            var result = await DbCentre.Workflows
                .Where(w => w.Id == id)
                .DeleteAsync();
            // True when at least one document matched the id; an unknown id gives false rather
            // than an error.
            return result.DeletedCount > 0;
        }

        public async Task<bool> ExistsAsync(DbObjectId id)
        {
            var count = await DbCentre.Workflows
                .Where(w => w.Id == id)
                .CountAsync();
            return count > 0;
        }

        public async Task<long> CountAsync()
        {
            return await DbCentre.Workflows.CountAsync();
        }

        public async Task<DravonixWorkflowCollection> GetPagedAsync(
            ITenantContext tenantContext,
            int pageNumber = 1,
            int pageSize = 50)
        {
            // The tenant is checked first so the call fails with a clear message instead of
            // reading Value from an empty nullable below.
            if (!tenantContext.CurrentTenantId.HasValue)
                throw new InvalidOperationException("Tenant context not set");

            // The same filtered query serves both the count and the page, so TotalRecordsCount
            // covers every tenant match, not just this page; for example, pageNumber 3 with
            // pageSize 50 skips 100 and returns items 101 to 150, newest first.
            var query = DbCentre.Workflows
                .Where(w => w.OwnerTenantId == tenantContext.CurrentTenantId.Value);

            // Get total count first
            var totalCount = await query.CountAsync();

            // Then get paged items
            var workflows = await query
                .OrderByDescending(w => w.CreatedOnUtc)
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize)
                .FetchAsync<DravonixWorkflow, DravonixWorkflowCollection>(false);

            // Set the total count
            workflows.TotalRecordsCount = (int)totalCount;
            return workflows;
        }

        public async Task<DravonixWorkflow> GetByWorkflowIdAsync(string workflowId)
        {
            return await DbCentre.Workflows
                .Where(w => w.WorkflowId == workflowId)
                .FetchAsync();
        }

        public async Task<DravonixWorkflowCollection> QueryWorkflowsAsync(WorkflowQuery query)
        {
            ArgumentNullException.ThrowIfNull(query);

            // Each filter below is added only when its value is present, and the filters combine
            // so all of them must match; an empty query matches every workflow in every tenant.
            var mongoQuery = DbCentre.Workflows;

            // Apply filters
            if (!string.IsNullOrEmpty(query.ContentAssetId))
                mongoQuery = mongoQuery.Where(w => w.ContentAssetId == query.ContentAssetId);

            if (!string.IsNullOrEmpty(query.DesignWorkOrderId))
                mongoQuery = mongoQuery.Where(w => w.DesignWorkOrderId == query.DesignWorkOrderId);

            if (!string.IsNullOrEmpty(query.ScheduleWorkOrderId))
                mongoQuery = mongoQuery.Where(w => w.ScheduleWorkOrderId == query.ScheduleWorkOrderId);

            if (!string.IsNullOrEmpty(query.DistributionWorkOrderId))
                mongoQuery = mongoQuery.Where(w => w.DistributionWorkOrderId == query.DistributionWorkOrderId);

            if (query.Status.HasValue)
                mongoQuery = mongoQuery.Where(w => w.Status == query.Status.Value);

            if (!string.IsNullOrEmpty(query.OwnerTenantId))
            {
                // The string tenant id is parsed into a DbObjectId so it can be compared with the
                // typed OwnerTenantId field.
                var ownerTenantId = DbObjectId.Parse(query.OwnerTenantId);
                mongoQuery = mongoQuery.Where(w => w.OwnerTenantId == ownerTenantId);
            }

            // Get total count
            var totalCount = await mongoQuery.CountAsync();

            // Apply paging
            var workflows = await mongoQuery
                .Skip(query.PageIndex * query.PageSize)
                .Take(query.PageSize)
                .FetchAsync<DravonixWorkflow, DravonixWorkflowCollection>(false);

            workflows.TotalRecordsCount = (int)totalCount;
            return workflows;
        }

        public async Task<DravonixWorkflowCollection> GetByStatusAsync(
            WorkflowStatus status,
            ITenantContext tenantContext,
            int pageNumber = 1,
            int pageSize = 50)
        {
            // Turns the one-based pageNumber into the zero-based PageIndex, so pageNumber 1
            // becomes 0, and throws when no tenant is set.
            var query = new WorkflowQuery
            {
                Status = status,
                OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
                PageIndex = pageNumber - 1,
                PageSize = pageSize,
                ExpectTotalCount = true
            };

            return await QueryWorkflowsAsync(query);
        }

        public async Task<DravonixWorkflowCollection> GetActiveWorkflowsAsync(
            ITenantContext tenantContext,
            int pageNumber = 1,
            int pageSize = 50)
        {
            // Active = Pending or InProgress
            var mongoQuery = DbCentre.Workflows
                .Where(w => w.OwnerTenantId == tenantContext.CurrentTenantId &&
                           (w.Status == WorkflowStatus.Pending ||
                            w.Status == WorkflowStatus.InProgress));

            var totalCount = await mongoQuery.CountAsync();

            var workflows = await mongoQuery
                .OrderByDescending(w => w.CreatedOnUtc)
                .Skip((pageNumber - 1) * pageSize)
                .Take(pageSize)
                .FetchAsync<DravonixWorkflow, DravonixWorkflowCollection>(false);

            // The count is cast to int to fit TotalRecordsCount.
            workflows.TotalRecordsCount = (int)totalCount;
            return workflows;
        }
    }
}
