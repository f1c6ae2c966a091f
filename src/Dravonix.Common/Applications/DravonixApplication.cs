/*
 * Holds an application record with a database id, a string application id and one owner tenant,
 * plus UTC creation and update times set on construction; the collection type lists them.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Applications;

public class DravonixApplication
{
    public DbObjectId Id { get; set; }
    public string? ApplicationId { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class DravonixApplicationCollection : EntityCollection<DravonixApplication>
{
}
