/*
 * Holds a workflow definition: its composite definition id next to separate type and version
 * fields, its name, description, category and tags, an active flag, a namespace, a usage count and
 * an owner tenant, with times that default to construction in UTC. The collection lists
 * definitions.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Workflows;

public class WorkflowDefinition
{
    public DbObjectId Id { get; set; }
    /// <summary>"Type:Version", e.g. "WebsiteChecker:1.0.0"</summary>
    public string? WorkflowDefinitionId { get; set; }
    public string? WorkflowType { get; set; }
    public string? Version { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Category { get; set; }
    public List<string> Tags { get; set; } = [];
    public bool IsActive { get; set; }
    public string? Namespace { get; set; }
    public long UsageCount { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class WorkflowDefinitionCollection : EntityCollection<WorkflowDefinition>
{
}
