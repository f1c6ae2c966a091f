/*
 * Holds a tenant's status page: slug, title, description, an optional custom domain, a public flag
 * and a last update time, along with creation and update times that default to construction in
 * UTC; the collection lists pages.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Monitoring;

public class StatusPage
{
    public DbObjectId Id { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public string? Slug { get; set; }
    public string? Title { get; set; }
    public string? Description { get; set; }
    public string? CustomDomain { get; set; }
    public bool IsPublic { get; set; }
    public DateTime? LastUpdatedUtc { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class StatusPageCollection : EntityCollection<StatusPage>
{
}
