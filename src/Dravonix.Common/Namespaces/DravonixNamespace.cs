/*
 * Holds a namespace record with a string namespace id, the string application id it sits under and
 * its owner tenant, plus UTC creation and update times; the collection lists namespaces.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Namespaces;

public class DravonixNamespace
{
    public DbObjectId Id { get; set; }
    public string? NamespaceId { get; set; }
    public string? ApplicationId { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class DravonixNamespaceCollection : EntityCollection<DravonixNamespace>
{
}
