using Dravonix.Common.Jobs.Enums;
using MongoDB.Bson;
using MongoDB.Driver;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Jobs;

public class JobQuery : EntityQuery
{
    public DbObjectId? Id { get; set; }
    public JobStatus? Status { get; set; }
    public string? JobType { get; set; }
    public string? QueueName { get; set; }
    public DbObjectId? WorkflowId { get; set; }
    public DbObjectId? ParentJobId { get; set; }
    public string? OwnerTenantId { get; set; }
    public string? OwnerApplicationId { get; set; }
    public string? Namespace { get; set; }
    public DateTime? ScheduledTimeUtc { get; set; }

    /// <summary>
    /// The filter on the job's id, type and status, or null when the query names none of them
    /// </summary>
    public JobFilter? GetFilter()
        => Id == null && JobType == null && Status == null
            ? null
            : new JobFilter { Id = Id, JobType = JobType, Status = Status };
}

/// <summary>
/// Matches the jobs whose id, type and status equal those that are set
/// </summary>
public class JobFilter : FilterDefinition<DravonixJob>
{
    public DbObjectId? Id { get; set; }
    public string? JobType { get; set; }
    public JobStatus? Status { get; set; }

    public override BsonDocument Render(RenderArgs<DravonixJob> args)
    {
        var builder = Builders<DravonixJob>.Filter;
        var filter = builder.Empty;
        if (Id != null)
            filter &= builder.Eq(j => j.Id, Id.Value);
        if (JobType != null)
            filter &= builder.Eq(j => j.JobType, JobType);
        if (Status != null)
            filter &= builder.Eq(j => j.Status, Status.Value);
        return filter.Render(args);
    }
}
