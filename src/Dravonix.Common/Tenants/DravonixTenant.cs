/*
 * Holds tenant records with a string tenant id, a name, a contact email, an active flag, a
 * subscription plan and expiry, and a configuration dictionary that starts empty rather than null.
 * It also defines their collection type and a query type that filters by active flag, plan and a
 * search term.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Tenants;

public class DravonixTenant
{
    public DbObjectId Id { get; set; }
    public string? TenantId { get; set; }
    public string? Name { get; set; }
    public string? ContactEmail { get; set; }
    public bool IsActive { get; set; }
    public string? SubscriptionPlan { get; set; }
    public DateTime? SubscriptionExpiryUtc { get; set; }
    public Dictionary<string, object> Configuration { get; set; } = [];
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class DravonixTenantCollection : EntityCollection<DravonixTenant>
{
}

public class TenantQuery : EntityQuery
{
    public bool? IsActive { get; set; }
    public string? SubscriptionPlan { get; set; }
    /// <summary>Matched, ignoring case, within the name or contact email</summary>
    public string? SearchTerm { get; set; }
}
