/*
 * Holds a trace of one workflow run for a tenant: a string trace id, nested workflow info holding
 * the workflow id, and nested execution info holding a Running or Completed result. Both nested
 * objects are created along with the trace, so neither is null on a new instance.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Telemetry;

public enum WorkflowExecutionResult
{
    Running,
    Completed
}

public class WorkflowExecutionTrace
{
    public DbObjectId Id { get; set; }
    public string? TraceId { get; set; }
    public DbObjectId TenantId { get; set; }
    public TraceWorkflowInfo WorkflowInfo { get; set; } = new();
    public TraceExecutionInfo ExecutionInfo { get; set; } = new();
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class TraceWorkflowInfo
{
    public DbObjectId WorkflowId { get; set; }
}

public class TraceExecutionInfo
{
    public WorkflowExecutionResult Status { get; set; }
}

public class WorkflowExecutionTraceCollection : EntityCollection<WorkflowExecutionTrace>
{
}
