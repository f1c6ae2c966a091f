/*
 * Holds an API key by its hash, together with its user and owner tenant; the collection lists
 * keys.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Authentication;

public class ApiKey
{
    public DbObjectId Id { get; set; }
    public string? KeyHash { get; set; }
    public string? UserId { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
}

public class ApiKeyCollection : EntityCollection<ApiKey>
{
}
