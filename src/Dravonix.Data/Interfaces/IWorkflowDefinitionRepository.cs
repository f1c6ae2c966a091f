using Dravonix.Common.Interfaces;
using Dravonix.Common.Workflows;
using OElite.Data;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for DravonixWorkflow definition data access operations.
/// </summary>
public interface IWorkflowDefinitionRepository 
{
    /// <summary>
    /// Creates a new workflow definition in the repository.
    /// </summary>
    /// <param name="definition">The workflow definition to create.</param>
    /// <returns>The created workflow definition.</returns>
    Task<WorkflowDefinition> AddAsync(WorkflowDefinition definition);

    /// <summary>
    /// Retrieves a workflow definition by its ID.
    /// </summary>
    /// <param name="id">The unique identifier.</param>
    /// <returns>The workflow definition, or null if not found.</returns>
    Task<WorkflowDefinition?> GetByIdAsync(OElite.DbObjectId id);

    /// <summary>
    /// Retrieves a workflow definition by its definition ID (with version).
    /// </summary>
    /// <param name="definitionId">The workflow definition identifier (e.g., "WebsiteChecker:1.0.0").</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <returns>The workflow definition, or null if not found.</returns>
    Task<WorkflowDefinition?> GetByWorkflowDefinitionIdAsync(string definitionId, ITenantContext tenantContext);

    /// <summary>
    /// Retrieves the latest version of a workflow definition by type.
    /// </summary>
    /// <param name="workflowType">The workflow type.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <returns>The latest workflow definition, or null if not found.</returns>
    Task<WorkflowDefinition?> GetLatestVersionAsync(string workflowType, ITenantContext tenantContext);

    /// <summary>
    /// Retrieves a specific version of a workflow definition.
    /// </summary>
    /// <param name="workflowType">The workflow type.</param>
    /// <param name="version">The version string.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <returns>The workflow definition, or null if not found.</returns>
    Task<WorkflowDefinition?> GetVersionAsync(string workflowType, string version, ITenantContext tenantContext);

    /// <summary>
    /// Retrieves all versions of a workflow type.
    /// </summary>
    /// <param name="workflowType">The workflow type.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <returns>Collection of workflow definitions sorted by version descending.</returns>
    Task<WorkflowDefinitionCollection> GetVersionsAsync(string workflowType, ITenantContext tenantContext);

    /// <summary>
    /// Retrieves all workflow definitions for a tenant.
    /// </summary>
    /// <param name="tenantContext">The tenant context.</param>
    /// <param name="pageNumber">The page number (1-based).</param>
    /// <param name="pageSize">The page size.</param>
    /// <returns>Collection of workflow definitions.</returns>
    Task<WorkflowDefinitionCollection> GetAllAsync(ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);

    /// <summary>
    /// Retrieves workflows by category.
    /// </summary>
    /// <param name="category">The workflow category.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <param name="pageNumber">The page number (1-based).</param>
    /// <param name="pageSize">The page size.</param>
    /// <returns>Collection of workflow definitions.</returns>
    Task<WorkflowDefinitionCollection> GetByCategoryAsync(string category, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);

    /// <summary>
    /// Searches workflows by name.
    /// </summary>
    /// <param name="searchTerm">The search term.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <param name="pageNumber">The page number (1-based).</param>
    /// <param name="pageSize">The page size.</param>
    /// <returns>Collection of workflow definitions matching the search term.</returns>
    Task<WorkflowDefinitionCollection> SearchByNameAsync(string searchTerm, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);

    /// <summary>
    /// Queries workflow definitions based on filter criteria.
    /// </summary>
    /// <param name="workflowType">Optional workflow type filter.</param>
    /// <param name="category">Optional category filter.</param>
    /// <param name="searchTerm">Optional search term for name/description.</param>
    /// <param name="tag">Optional tag filter.</param>
    /// <param name="isActive">Optional active state filter.</param>
    /// <param name="namespace">Optional namespace filter.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <param name="pageNumber">The page number (1-based).</param>
    /// <param name="pageSize">The page size.</param>
    /// <returns>Collection of matching workflow definitions.</returns>
    Task<WorkflowDefinitionCollection> QueryAsync(
        string? workflowType,
        string? category,
        string? searchTerm,
        string? tag,
        bool? isActive,
        string? @namespace,
        ITenantContext tenantContext,
        int pageNumber = 1,
        int pageSize = 50);

    /// <summary>
    /// Updates an existing workflow definition.
    /// </summary>
    /// <param name="definition">The workflow definition to update.</param>
    /// <returns>The updated workflow definition.</returns>
    Task<WorkflowDefinition> UpdateAsync(WorkflowDefinition definition);

    /// <summary>
    /// Deletes a workflow definition from the repository.
    /// </summary>
    /// <param name="id">The ID of the workflow definition to delete.</param>
    /// <returns>True if deleted successfully, false otherwise.</returns>
    Task<bool> DeleteAsync(OElite.DbObjectId id);

    /// <summary>
    /// Increments the usage count for a workflow definition.
    /// </summary>
    /// <param name="id">The workflow definition ID.</param>
    /// <returns>True if successful, false otherwise.</returns>
    Task<bool> IncrementUsageCountAsync(OElite.DbObjectId id);
}
