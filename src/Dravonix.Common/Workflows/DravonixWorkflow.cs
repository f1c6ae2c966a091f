/*
 * Holds workflow records carrying the string ids of a content asset and of design, schedule and
 * distribution work orders, with a Pending, InProgress or Completed status and an owner tenant.
 * The query type mirrors those ids and the status, with the tenant given as a string. Creation and
 * update times default to construction in UTC.
 */
using Dravonix.Common.Workflows.Enums;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Workflows;

public class DravonixWorkflow
{
    public DbObjectId Id { get; set; }
    public string? WorkflowId { get; set; }
    public string? ContentAssetId { get; set; }
    public string? DesignWorkOrderId { get; set; }
    public string? ScheduleWorkOrderId { get; set; }
    public string? DistributionWorkOrderId { get; set; }
    public WorkflowStatus Status { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class DravonixWorkflowCollection : EntityCollection<DravonixWorkflow>
{
}

public class WorkflowQuery : EntityQuery
{
    public string? ContentAssetId { get; set; }
    public string? DesignWorkOrderId { get; set; }
    public string? ScheduleWorkOrderId { get; set; }
    public string? DistributionWorkOrderId { get; set; }
    public WorkflowStatus? Status { get; set; }
    public string? OwnerTenantId { get; set; }
}
