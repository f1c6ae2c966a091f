/*
 * Holds a metrics sample for a tenant's workflow, with its timestamp and window length in seconds
 * and an update time that defaults to construction in UTC.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Telemetry;

public class WorkflowMetrics
{
    public DbObjectId Id { get; set; }
    public DbObjectId WorkflowId { get; set; }
    public DbObjectId TenantId { get; set; }
    public DateTime Timestamp { get; set; }
    public int TimeWindowSeconds { get; set; }
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class WorkflowMetricsCollection : EntityCollection<WorkflowMetrics>
{
}
