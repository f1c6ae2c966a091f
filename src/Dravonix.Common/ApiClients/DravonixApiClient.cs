/*
 * Holds an API client record: its client id and name, a hashed secret, an active flag, scopes,
 * free-form configuration, last use time, and owner tenant, application and namespace. Creation
 * and update times default to the moment of construction in UTC, and the empty collection type
 * lists clients.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.ApiClients;

public class DravonixApiClient
{
    public DbObjectId Id { get; set; }
    public string? ClientId { get; set; }
    public string? Name { get; set; }
    public string? ClientSecretHash { get; set; }
    public bool IsActive { get; set; }
    public List<string> Scopes { get; set; } = [];
    public Dictionary<string, object> Configuration { get; set; } = [];
    public DateTime? LastUsedOnUtc { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DbObjectId? OwnerApplicationId { get; set; }
    public string? Namespace { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class DravonixApiClientCollection : EntityCollection<DravonixApiClient>
{
}
