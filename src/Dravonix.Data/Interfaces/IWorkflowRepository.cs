using Dravonix.Common.Interfaces;
using Dravonix.Common.Workflows;
using Dravonix.Common.Workflows.Enums;
using OElite.Data;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for DravonixWorkflow data access operations.
/// </summary>
public interface IWorkflowRepository : IDataRepository<DravonixDbCentre>
{
	/// <summary>
	/// Creates a new workflow instance in the repository.
	/// </summary>
	/// <param name="entity">The workflow instance to create.</param>
	/// <returns>The created workflow instance.</returns>
	Task<DravonixWorkflow> AddAsync(DravonixWorkflow entity);

	/// <summary>
	/// Updates an existing workflow instance in the repository.
	/// </summary>
	/// <param name="entity">The workflow instance to update.</param>
	/// <returns>The updated workflow instance.</returns>
	Task<DravonixWorkflow> UpdateAsync(DravonixWorkflow entity);

	/// <summary>
	/// Gets a workflow instance by its ID.
	/// </summary>
	/// <param name="id">The unique identifier.</param>
	/// <returns>The workflow instance if found, otherwise null.</returns>
	Task<DravonixWorkflow?> GetByIdAsync(OElite.DbObjectId id);

	/// <summary>
	/// Deletes a workflow instance from the repository.
	/// </summary>
	/// <param name="id">The ID of the workflow instance to delete.</param>
	/// <returns>True if the instance was deleted successfully, otherwise false.</returns>
	Task<bool> DeleteAsync(OElite.DbObjectId id);

	/// <summary>
	/// Checks if a workflow instance exists in the repository.
	/// </summary>
	/// <param name="id">The ID to check.</param>
	/// <returns>True if the instance exists, false otherwise.</returns>
	Task<bool> ExistsAsync(OElite.DbObjectId id);

	/// <summary>
	/// Counts the total number of workflow instances for the current tenant.
	/// </summary>
	/// <returns>The count of instances.</returns>
	Task<long> CountAsync();

	/// <summary>
	/// Gets the workflow instances with pagination.
	/// </summary>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="pageNumber">The page number (1-based).</param>
	/// <param name="pageSize">The page size.</param>
	/// <returns>Collection of workflow instances.</returns>
	Task<DravonixWorkflowCollection> GetPagedAsync(ITenantContext tenantContext,
		int pageNumber = 1,
		int pageSize = 50);

	/// <summary>
	/// Gets a workflow instance by its workflow instance ID.
	/// </summary>
	/// <param name="workflowId">The unique workflow identifier.</param>
	/// <returns>The workflow instance if found, otherwise null.</returns>
	Task<DravonixWorkflow?> GetByWorkflowIdAsync(string workflowId);

	/// <summary>
	/// Gets workflows by status.
	/// </summary>
	/// <param name="status">The workflow status.</param>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="pageNumber">The page number (1-based).</param>
	/// <param name="pageSize">The page size.</param>
	/// <returns>Collection of workflow instances with the specified status.</returns>
	Task<DravonixWorkflowCollection> GetByStatusAsync(WorkflowStatus status,
		ITenantContext tenantContext,
		int pageNumber = 1,
		int pageSize = 50);

	/// <summary>
	/// Gets workflows that are currently active or have errors.
	/// </summary>
	/// <param name="tenantContext">The tenant context.</param>
	/// <param name="pageNumber">The page number (1-based).</param>
	/// <param name="pageSize">The page size.</param>
	/// <returns>Collection of active workflow instances.</returns>
	Task<DravonixWorkflowCollection> GetActiveWorkflowsAsync(ITenantContext tenantContext,
		int pageNumber = 1,
		int pageSize = 50);

	/// <summary>
	/// Searches workflow instances based on the provided query criteria.
	/// </summary>
	/// <param name="query">The query parameters defining the search filters.</param>
	/// <returns>A collection of workflow instances that match the specified query.</returns>
	Task<DravonixWorkflowCollection> QueryWorkflowsAsync(WorkflowQuery query);
}
