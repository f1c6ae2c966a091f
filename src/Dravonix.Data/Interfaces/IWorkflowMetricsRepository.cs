using Dravonix.Common.Interfaces;
using Dravonix.Common.Telemetry;
using OElite;
using OElite.Data;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for workflow metrics data access operations.
/// </summary>
public interface IWorkflowMetricsRepository : IDataRepository<DravonixDbCentre>
{
	/// <summary>
	/// Gets metrics for a specific workflow.
	/// </summary>
	/// <param name="workflowId">The workflow ID.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>The collection of workflow metrics.</returns>
	Task<WorkflowMetricsCollection> GetMetricsForWorkflowAsync(DbObjectId workflowId, ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets metrics within a time range.
	/// </summary>
	/// <param name="fromDate">Start date for the time range.</param>
	/// <param name="toDate">End date for the time range.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="maxResults">Maximum number of results to return.</param>
	/// <returns>The collection of workflow metrics in the time range.</returns>
	Task<WorkflowMetricsCollection> GetMetricsAsync(DateTime fromDate, DateTime toDate, ITenantContext tenantContext, int maxResults = 1000);

	/// <summary>
	/// Gets the most recent metrics for a workflow.
	/// </summary>
	/// <param name="workflowId">The workflow ID.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <returns>The latest workflow metrics, or null if no metrics exist.</returns>
	Task<WorkflowMetrics?> GetLatestMetricsAsync(DbObjectId workflowId, ITenantContext tenantContext);

	/// <summary>
	/// Gets aggregated metrics for a workflow over time windows.
	/// </summary>
	/// <param name="workflowId">The workflow ID.</param>
	/// <param name="fromDate">Start date for aggregation.</param>
	/// <param name="toDate">End date for aggregation.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="timeWindowSeconds">Time window for aggregation in seconds (default: 300 = 5 minutes).</param>
	/// <returns>The aggregated metrics collection.</returns>
	Task<WorkflowMetricsCollection> GetAggregatedMetricsAsync(DbObjectId workflowId, DateTime fromDate, DateTime toDate, ITenantContext tenantContext, int timeWindowSeconds = 300);

	/// <summary>
	/// Deletes old metrics beyond a certain date (for cleanup/maintenance).
	/// </summary>
	/// <param name="olderThanUtc">Delete metrics older than this UTC date.</param>
	/// <param name="maxResults">Maximum number of metrics to delete per tenant.</param>
	/// <returns>The number of documents deleted.</returns>
	Task<long> CleanupOldMetricsAsync(DateTime olderThanUtc, int maxResults = 10000);
}
