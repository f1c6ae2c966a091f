/*
 * Holds a subscriber to a tenant's status page: contact email, name and phone, an active flag, an
 * unsubscribe token, and the email verification token, flag and time. Creation and update times
 * default to construction in UTC, and the collection lists subscribers.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Monitoring;

public class NotificationSubscription
{
    public DbObjectId Id { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DbObjectId StatusPageId { get; set; }
    public string? Email { get; set; }
    public string? Name { get; set; }
    public string? PhoneNumber { get; set; }
    public bool IsActive { get; set; }
    public string? UnsubscribeToken { get; set; }
    public string? EmailVerificationToken { get; set; }
    public bool IsEmailVerified { get; set; }
    public DateTime? EmailVerifiedOnUtc { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class NotificationSubscriptionCollection : EntityCollection<NotificationSubscription>
{
}
