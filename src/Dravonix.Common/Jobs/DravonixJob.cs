/*
 * Holds a job record: its string job id and type, status, queue and priority, links to a workflow,
 * a parent job and the jobs it depends on, its scheduled time, the worker and timing of its run,
 * its result or error details, its retry count, and its owner tenant, application and namespace.
 * Creation and update times default to construction in UTC.
 */
using Dravonix.Common.Jobs.Enums;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Jobs;

public class DravonixJob
{
    public DbObjectId Id { get; set; }
    public string? JobId { get; set; }
    public string? JobType { get; set; }
    /// <summary>
    /// An unset Status is Pending, because that is the first JobStatus value.
    /// </summary>
    public JobStatus Status { get; set; }
    public string? QueueName { get; set; }
    public int Priority { get; set; }
    public DbObjectId? WorkflowId { get; set; }
    public DbObjectId? ParentJobId { get; set; }
    public List<DbObjectId> DependencyJobIds { get; set; } = [];
    public DateTime? ScheduledForUtc { get; set; }
    public string? WorkerId { get; set; }
    public DateTime? StartedOnUtc { get; set; }
    public DateTime? CompletedOnUtc { get; set; }
    public long? ExecutionDurationMs { get; set; }
    public string? Result { get; set; }
    public string? ErrorMessage { get; set; }
    public string? StackTrace { get; set; }
    public int RetryCount { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DbObjectId? OwnerApplicationId { get; set; }
    public string? Namespace { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class DravonixJobCollection : EntityCollection<DravonixJob>
{
}
