/*
 * Declares job storage on IDataRepository. It covers add, update and delete of a single job, reads
 * and deletes driven by a JobQuery, and lookup by string job id. It also lists a tenant's jobs in
 * pages by status, type, queue, pending state or schedule time.
 */
using OElite;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Jobs;
using Dravonix.Common.Jobs.Enums;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

public interface IJobRepository : IDataRepository<DravonixDbCentre>
{
    Task<DravonixJob> AddAsync(DravonixJob job);
    Task<DravonixJob?> UpdateAsync(DravonixJob job);
    Task<bool> DeleteAsync(DbObjectId id);
    Task<DravonixJobCollection> QueryJobsAsync(JobQuery query);
    Task<DravonixJob?> UpdateJobAsync(DravonixJob job);
    Task<bool> DeleteJobAsync(JobQuery query);
    Task<DravonixJob?> GetByJobIdAsync(string jobId);
    /// <summary>
    /// Default arguments on an interface apply to calls made through the interface type. Callers
    /// that hold an IJobRepository therefore get page 1 and size 50, whatever defaults an
    /// implementation declares.
    /// </summary>
    Task<DravonixJobCollection> GetByStatusAsync(JobStatus status, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    Task<DravonixJobCollection> GetByTypeAsync(string jobType, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    Task<DravonixJobCollection> GetByQueueAsync(string queueName, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    Task<DravonixJobCollection> GetPendingJobsAsync(ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    Task<DravonixJobCollection> GetScheduledJobsAsync(DateTime beforeUtc, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
}
