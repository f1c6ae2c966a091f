using Dravonix.Common.Interfaces;
using Dravonix.Common.Telemetry;
using OElite;
using OElite.Data;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for workflow execution trace data access operations.
/// </summary>
public interface IWorkflowExecutionTraceRepository : IDataRepository<DravonixDbCentre>
{
	/// <summary>
	/// Gets execution traces for a specific workflow.
	/// </summary>
	/// <param name="workflowId">The workflow ID.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>The collection of workflow execution traces.</returns>
	Task<WorkflowExecutionTraceCollection> GetTracesForWorkflowAsync(DbObjectId workflowId, ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets a specific execution trace by trace ID.
	/// </summary>
	/// <param name="traceId">The trace ID.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <returns>The workflow execution trace, or null if not found.</returns>
	Task<WorkflowExecutionTrace?> GetByTraceIdAsync(string traceId, ITenantContext tenantContext);

	/// <summary>
	/// Gets execution traces within a time range.
	/// </summary>
	/// <param name="fromDate">Start date for the time range.</param>
	/// <param name="toDate">End date for the time range.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>The collection of traces in the time range.</returns>
	Task<WorkflowExecutionTraceCollection> GetTracesAsync(DateTime fromDate, DateTime toDate, ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets currently active traces (executions in progress).
	/// </summary>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>The collection of active traces.</returns>
	Task<WorkflowExecutionTraceCollection> GetActiveTracesAsync(ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Deletes old traces beyond a certain date (for cleanup/maintenance).
	/// </summary>
	/// <param name="olderThanUtc">Delete traces older than this UTC date.</param>
	/// <param name="maxResults">Maximum number of traces to delete per tenant.</param>
	/// <returns>The number of documents deleted.</returns>
	Task<long> CleanupOldTracesAsync(DateTime olderThanUtc, int maxResults = 10000);
}
