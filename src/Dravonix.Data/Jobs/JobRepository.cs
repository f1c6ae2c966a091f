using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Jobs;
using Dravonix.Common.Jobs.Enums;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;
using OElite;
using OElite.Data;
using OElite.Restme.MongoDb;

namespace Dravonix.Data.Jobs;

/// <summary>
/// Repository implementation for DravonixJob entity operations
/// Handles all job-related database queries and updates
/// </summary>
public class JobRepository : DravonixDbRepository, IJobRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="JobRepository"/> class
    /// </summary>
    /// <param name="dbCentre">The database connection centre</param>
    /// <param name="appConfig">Dravonix configuration containing database name and other settings</param>
    public JobRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig) { }

    /// <summary>
    /// Adds a new job to the database
    /// </summary>
    /// <param name="job">Job to add</param>
    /// <returns>Added job with generated ID</returns>
    public async Task<DravonixJob> AddAsync(DravonixJob job)
    {
        // An Id supplied by the caller is kept. Because upsert is on, a job with an existing Id
        // overwrites the stored one.
        if (job.Id.IsNullOrEmpty())
            job.Id = DbObjectId.NewId();

        // Use ReplaceAsync to save and preserve subclass-specific fields
        // InsertAsync can lose fields not part of the base DravonixJob class
        await DbCentre.Jobs.ReplaceAsync(job, true);
        return job;
    }

    /// <summary>
    /// Updates an existing job
    /// </summary>
    /// <param name="job">Job with updated values</param>
    /// <returns>Updated job</returns>
    public async Task<DravonixJob> UpdateAsync(DravonixJob job)
    {
        // The timestamp is stamped before the write so the stored document carries it.
        job.UpdatedOnUtc = DateTime.UtcNow;
        
        // Use ReplaceAsync to update and preserve subclass-specific fields
        // UpdateAsync may not serialize all derived class properties correctly
        await DbCentre.Jobs.ReplaceAsync(job);
        return job;
    }

    /// <summary>
    /// Deletes a job by ID
    /// </summary>
    /// <param name="id">Job ID to delete</param>
    /// <returns>True if job was deleted</returns>
    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.Jobs.Where(j => j.Id == id).DeleteAsync();
        return result.DeletedCount > 0;
    }

    /// <summary>
    /// Updates a job's status
    /// </summary>
    /// <param name="job">Job with updated status</param>
    /// <returns>Updated job</returns>
    public async Task<DravonixJob> UpdateJobAsync(DravonixJob job)
    {
        // Same write as UpdateAsync: the whole document is replaced, not only Status.
        job.UpdatedOnUtc = DateTime.UtcNow;
        
        // Use ReplaceAsync to preserve subclass-specific fields
        await DbCentre.Jobs.ReplaceAsync(job);
        return job;
    }

    /// <summary>
    /// Deletes jobs matching the given query
    /// </summary>
    /// <param name="query">Query to match jobs for deletion (uses GetFilter internally)</param>
    /// <returns>True if at least one job was deleted</returns>
    public async Task<bool> DeleteJobAsync(JobQuery query)
    {
        try
        {
            // Every job that matches the filter is removed in a single call.
            var result = await DbCentre.Jobs.DeleteManyAsync(query.GetFilter());
            return result.DeletedCount > 0;
        }
        catch (Exception ex)
        {
            // Any exception other than ArgumentNullException is logged to the console and
            // rethrown.
            System.Console.WriteLine($"Error deleting jobs: {ex.Message}");
            if (ex is ArgumentNullException) return false; // a query that names no filter deletes nothing
            throw;
        }
    }
    
    /// <summary>
    /// Gets a job by its unique job ID
    /// </summary>
    /// <param name="jobId">Job ID to search for</param>
    /// <returns>Job if found, null otherwise</returns>
    public async Task<DravonixJob> GetByJobIdAsync(string jobId)
    {
        // Matches on the string JobId, not on the DbObjectId Id used by the other lookups.
        return await DbCentre
            .Jobs
            .Where(j => j.JobId == jobId)
            .FetchAsync();
    }

    /// <summary>
    /// Gets jobs by status for current tenant (from context)
    /// </summary>
    public async Task<DravonixJobCollection> GetByStatusAsync(JobStatus status, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        // Throws InvalidOperationException before any query when no tenant is set. pageNumber is
        // 1-based and PageIndex is 0-based, so page 1 maps to index 0. The tenant id is passed as
        // a string, and QueryJobsAsync parses it back.
        var query = new JobQuery
        {
            Status = status,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "desc",
            ExpectTotalCount = true
        };
        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets jobs by type for current tenant (from context)
    /// </summary>
    public async Task<DravonixJobCollection> GetByTypeAsync(string jobType, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        var query = new JobQuery
        {
            JobType = jobType,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "desc",
            ExpectTotalCount = true
        };
        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets jobs for current queue and tenant (from context)
    /// </summary>
    public async Task<DravonixJobCollection> GetByQueueAsync(string queueName, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        var query = new JobQuery
        {
            QueueName = queueName,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "desc",
            ExpectTotalCount = true
        };
        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets pending jobs ready for execution for current tenant (from context)
    /// </summary>
    public async Task<DravonixJobCollection> GetPendingJobsAsync(ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        // Sorted by ascending Priority, so the smallest Priority value comes first.
        var query = new JobQuery
        {
            Status = JobStatus.Pending,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "Priority",
            SortDirection = "asc",
            ExpectTotalCount = true
        };
        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets jobs scheduled for execution before a specific time for current tenant (from context)
    /// </summary>
    public async Task<DravonixJobCollection> GetScheduledJobsAsync(System.DateTime beforeUtc, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        // In QueryJobsAsync, ScheduledTimeUtc becomes an inclusive upper bound on ScheduledForUtc,
        // so a job due exactly at beforeUtc is included.
        var query = new JobQuery
        {
            Status = JobStatus.Scheduled,
            ScheduledTimeUtc = beforeUtc,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "ScheduledForUtc",
            SortDirection = "asc",
            ExpectTotalCount = true
        };
        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets jobs by workflow ID for current tenant (from context)
    /// </summary>
    public async Task<DravonixJobCollection> GetByWorkflowIdAsync(DbObjectId workflowId, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        // Sorted oldest first, unlike the status, type and queue lookups, which sort newest first.
        var query = new JobQuery
        {
            WorkflowId = workflowId,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "asc",
            ExpectTotalCount = true
        };
        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets child jobs by parent job ID for current tenant (from context)
    /// </summary>
    public async Task<DravonixJobCollection> GetChildJobsAsync(DbObjectId parentJobId, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        // Matches on ParentJobId. GetChildJobsForCurrentTenantAsync matches on DependencyJobIds
        // instead.
        var query = new JobQuery
        {
            ParentJobId = parentJobId,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "asc",
            ExpectTotalCount = true
        };
        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Assigns a job to a worker
    /// </summary>
    public async Task<bool> AssignToWorkerAsync(DbObjectId jobId, string workerId)
    {
        // Only WorkerId and UpdatedOnUtc change, and Status is left as it is. Returns false
        // without writing when the job does not exist.
        var job = await DbCentre
            .Jobs
            .Where(j => j.Id == jobId)
            .FetchAsync();

        if (job == null)
            return false;

        job.WorkerId = workerId;
        job.UpdatedOnUtc = System.DateTime.UtcNow;

        // Use ReplaceAsync to preserve subclass-specific fields
        await DbCentre.Jobs.ReplaceAsync(job);
        return true;
    }

    /// <summary>
    /// Marks a job as started
    /// </summary>
    public async Task<bool> MarkAsStartedAsync(DbObjectId jobId, string workerId)
    {
        var job = await DbCentre
            .Jobs
            .Where(j => j.Id == jobId)
            .FetchAsync();

        if (job == null)
            return false;

        // Sets Processing whatever the current status is, and overwrites any earlier StartedOnUtc
        // and WorkerId.
        job.Status = JobStatus.Processing;
        job.StartedOnUtc = System.DateTime.UtcNow;
        job.WorkerId = workerId;
        job.UpdatedOnUtc = System.DateTime.UtcNow;

        // Use ReplaceAsync to preserve subclass-specific fields
        await DbCentre.Jobs.ReplaceAsync(job);
        return true;
    }

    /// <summary>
    /// Marks a job as completed with result
    /// </summary>
    public async Task<bool> MarkAsCompletedAsync(DbObjectId jobId, object? result = null)
    {
        var job = await DbCentre
            .Jobs
            .Where(j => j.Id == jobId)
            .FetchAsync();

        if (job == null)
            return false;

        job.Status = JobStatus.Completed;
        // CompletedOnUtc is set before the duration is computed from it. The duration is in whole
        // milliseconds, truncated: a job started at 10:00:00.000 and completed at 10:00:02.5007
        // gives 2500. A job with no StartedOnUtc keeps its previous ExecutionDurationMs.
        job.CompletedOnUtc = System.DateTime.UtcNow;
        // Result is stored as a JSON string, and a null result clears any earlier value.
        job.Result = result != null ? JsonSerializer.Serialize(result) : null;
        job.UpdatedOnUtc = System.DateTime.UtcNow;

        // Calculate execution duration
        if (job.StartedOnUtc.HasValue)
            job.ExecutionDurationMs = (long)(job.CompletedOnUtc.Value - job.StartedOnUtc.Value).TotalMilliseconds;

        // Use ReplaceAsync to preserve subclass-specific fields
        await DbCentre.Jobs.ReplaceAsync(job);
        return true;
    }

    /// <summary>
    /// Marks a job as failed with error details
    /// </summary>
    public async Task<bool> MarkAsFailedAsync(DbObjectId jobId, string errorMessage, string? stackTrace = null)
    {
        var job = await DbCentre
                .Jobs
                .Where(j => j.Id == jobId)
                .FetchAsync();

        if (job == null)
            return false;

        job.Status = JobStatus.Failed;
        // Uses the same duration rule as MarkAsCompletedAsync. A null stackTrace clears any
        // earlier trace.
        job.CompletedOnUtc = System.DateTime.UtcNow;
        job.ErrorMessage = errorMessage;
        job.StackTrace = stackTrace;
        job.UpdatedOnUtc = System.DateTime.UtcNow;

        // Calculate execution duration
        if (job.StartedOnUtc.HasValue)
            job.ExecutionDurationMs = (long)(job.CompletedOnUtc.Value - job.StartedOnUtc.Value).TotalMilliseconds;

        // Use ReplaceAsync to preserve subclass-specific fields
        await DbCentre.Jobs.ReplaceAsync(job);
        return true;
    }

    /// <summary>
    /// Increments retry count and resets status to Queued
    /// </summary>
    public async Task<bool> IncrementRetryCountAsync(DbObjectId jobId)
    {
        // This read only checks that the job exists. The write below changes RetryCount, Status
        // and UpdatedOnUtc in place; for example, RetryCount 2 becomes 3 and Status becomes
        // Queued.
        var job = await DbCentre
                .Jobs
                .Where(j => j.Id == jobId)
                .FetchAsync();

        if (job == null)
            return false;

        // Update the named fields only, which preserves subclass-specific fields
        await DbCentre.Jobs.Where(j => j.Id == jobId).UpdateAsync(u => u.Inc(j => j.RetryCount, 1)
            .Set(j => j.Status, JobStatus.Queued).Set(j => j.UpdatedOnUtc, System.DateTime.UtcNow));
        return true;
    }

    /// <summary>
    /// Executes advanced query with multiple filters and pagination
    /// </summary>
    public async Task<DravonixJobCollection> QueryJobsAsync(JobQuery query)
    {
        // All conditions are combined with AND, and a null or empty value drops its condition.
        IMongoQuery<DravonixJob> queryBuilder = DbCentre.Jobs;
        
        // Apply filters
        if (query.GetFilter() != null)
        {
            // Only Id, JobType and Status are read from GetFilter. The other JobQuery fields are
            // applied one by one below.
            var filter = query.GetFilter()!;
            
            // Apply each filter individually
            if (filter.Id != null)
                queryBuilder = queryBuilder.Where(j => j.Id == filter.Id);
                
            if (filter.JobType != null)
                queryBuilder = queryBuilder.Where(j => j.JobType == filter.JobType);
                
            if (filter.Status != null)
                queryBuilder = queryBuilder.Where(j => j.Status == filter.Status);
        }
        
        // Handle special cases that need manual query construction
        if (query.ScheduledTimeUtc.HasValue)
            queryBuilder = queryBuilder.Where(j => j.ScheduledForUtc <= query.ScheduledTimeUtc);

        if (!string.IsNullOrEmpty(query.QueueName))
            queryBuilder = queryBuilder.Where(j => j.QueueName == query.QueueName);

        if (query.WorkflowId.HasValue)
            queryBuilder = queryBuilder.Where(j => j.WorkflowId == query.WorkflowId);

        if (query.ParentJobId.HasValue)
            queryBuilder = queryBuilder.Where(j => j.ParentJobId == query.ParentJobId);

        // OwnerTenantId and OwnerApplicationId are held as strings and are parsed to DbObjectId
        // inside the condition.
        if (!string.IsNullOrEmpty(query.OwnerTenantId))
            queryBuilder = queryBuilder.Where(j => j.OwnerTenantId == DbObjectId.Parse(query.OwnerTenantId));

        if (!string.IsNullOrEmpty(query.OwnerApplicationId))
            queryBuilder = queryBuilder.Where(j => j.OwnerApplicationId == DbObjectId.Parse(query.OwnerApplicationId));

        if (!string.IsNullOrEmpty(query.Namespace))
            queryBuilder = queryBuilder.Where(j => j.Namespace == query.Namespace);

        // Apply sort and pagination
        queryBuilder = queryBuilder.SetQueryOptions(query, nameof(DravonixJob.CreatedOnUtc));
        
        var result = await queryBuilder.FetchAsync<DravonixJob, DravonixJobCollection>(true);
        return result;
    }

    /// <summary>
    /// Cleans up old jobs based on retention policy
    /// </summary>
    public async Task<long> CleanupOldJobsAsync(System.DateTime olderThanUtc, List<JobStatus>? statusesToClean = null,
                                                int maxResults = 5000)
    {
        // With no list given, only Completed, Failed and Cancelled jobs are removed. An empty list
        // matches nothing.
        statusesToClean ??= [JobStatus.Completed, JobStatus.Failed, JobStatus.Cancelled];

        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;
        
        var deleteCount = 0L;
        // Age is judged by CreatedOnUtc, not by completion time. At most maxResults jobs are
        // removed per call, so a larger backlog needs repeated calls.
        var oldJobs = await DbCentre.Jobs
                                    .Where(j => j.CreatedOnUtc < olderThanUtc && statusesToClean.Contains(j.Status))
                                    .Take(maxResults)
                                    .FetchAsync<DravonixJob, DravonixJobCollection>(false);
        foreach (var job in oldJobs)
        {
            // Each job is deleted by Id. A job already removed elsewhere reports 0 and is not
            // counted.
            var deleteResult = await DbCentre.Jobs
                                             .Where(j => j.Id == job.Id)
                                             .DeleteAsync();
            if (deleteResult.DeletedCount > 0)
                deleteCount++;
        }

        return deleteCount;
    }

    /// <summary>
    /// Gets child jobs depending on a parent job ID for the current tenant (tenant isolation)
    /// </summary>
    public async Task<DravonixJobCollection> GetChildJobsForCurrentTenantAsync(DbObjectId parentJobId, 
                                                                            ITenantContext tenantContext, int maxResults = 1000)
    {
        // A missing tenant throws before any query runs.
        var tenantId = tenantContext.CurrentTenantId;
        if (!tenantId.HasValue)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Guard against unbounded queries
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit; // Cap at 100k to prevent OOM

        // Matches jobs whose DependencyJobIds contains parentJobId, not their ParentJobId. No sort
        // order is applied.
        var childJobs = await DbCentre.Jobs
                                      .Where(j => j.DependencyJobIds.Contains(parentJobId) && j.OwnerTenantId == tenantContext.CurrentTenantId.Value)
                                      .Take(maxResults)
                                      .FetchAsync<DravonixJob, DravonixJobCollection>(false);

        return childJobs;
    }

    /// <summary>
    /// Gets jobs by status for current tenant and application context
    /// </summary>
    public async Task<DravonixJobCollection> GetByStatusForCurrentApplicationAsync(JobStatus status, ITenantContext tenantContext, 
                                                                                IApplicationContext applicationContext, int pageNumber = 1, int pageSize = 50)
    {
        // A null application id or namespace drops that filter, so the result then spans every
        // application or namespace in the tenant.
        var query = new JobQuery
        {
            Status = status,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "desc",
            ExpectTotalCount = true
        };

        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets jobs by type for current tenant and application context
    /// </summary>
    public async Task<DravonixJobCollection> GetByTypeForCurrentApplicationAsync(string jobType, ITenantContext tenantContext, 
                                                                              IApplicationContext applicationContext, int pageNumber = 1, int pageSize = 50)
    {
        var query = new JobQuery
        {
            JobType = jobType,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "desc",
            ExpectTotalCount = true
        };

        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets jobs for current queue, tenant, and application context
    /// </summary>
    public async Task<DravonixJobCollection> GetByQueueForCurrentApplicationAsync(string queueName, ITenantContext tenantContext, 
                                                                               IApplicationContext applicationContext, int pageNumber = 1, int pageSize = 50)
    {
        var query = new JobQuery
        {
            QueueName = queueName,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "desc",
            ExpectTotalCount = true
        };

        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets pending jobs ready for execution for current tenant and application context
    /// </summary>
    public async Task<DravonixJobCollection> GetPendingJobsForCurrentApplicationAsync(ITenantContext tenantContext, 
                                                                                   IApplicationContext applicationContext, int pageNumber = 1, int pageSize = 50)
    {
        // Same Priority ordering as GetPendingJobsAsync, narrowed further by the application and
        // namespace when they are set.
        var query = new JobQuery
        {
            Status = JobStatus.Pending,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "Priority",
            SortDirection = "asc",
            ExpectTotalCount = true
        };

        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets jobs by workflow ID for current tenant and application context
    /// </summary>
    public async Task<DravonixJobCollection> GetByWorkflowIdForCurrentApplicationAsync(DbObjectId workflowId, ITenantContext tenantContext, 
                                                                                    IApplicationContext applicationContext, int pageNumber = 1, int pageSize = 50)
    {
        var query = new JobQuery
        {
            WorkflowId = workflowId,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "asc",
            ExpectTotalCount = true
        };

        return await QueryJobsAsync(query);
    }

    /// <summary>
    /// Gets child jobs by parent job ID for current tenant and application context
    /// </summary>
    public async Task<DravonixJobCollection> GetChildJobsForCurrentApplicationAsync(DbObjectId parentJobId, ITenantContext tenantContext, 
                                                                                 IApplicationContext applicationContext, int pageNumber = 1, int pageSize = 50)
    {
        var query = new JobQuery
        {
            ParentJobId = parentJobId,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            OwnerApplicationId = applicationContext.CurrentApplicationId?.ToString(),
            Namespace = applicationContext.CurrentNamespace,
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            SortBy = "CreatedOnUtc",
            SortDirection = "asc",
            ExpectTotalCount = true
        };

        return await QueryJobsAsync(query);
    }
}
