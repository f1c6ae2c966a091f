/*
 * Holds a subscription with a string tenant id, an Active or Inactive status and an expiry time,
 * together with its collection type.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Billing;

public enum SubscriptionStatus
{
    Active,
    Inactive
}

public class Subscription
{
    public DbObjectId Id { get; set; }
    public string? TenantId { get; set; }
    public SubscriptionStatus Status { get; set; }
    public DateTime ExpiryUtc { get; set; }
}

public class SubscriptionCollection : EntityCollection<Subscription>
{
}
