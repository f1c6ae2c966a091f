/*
 * Holds a tenant's notification channel: its Email or Webhook type, whether it is enabled and when
 * it was last used, with creation and update times that default to construction in UTC; the
 * collection lists channels.
 */
using Dravonix.Common.Monitoring.Enums;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Monitoring;

public class NotificationChannel
{
    public DbObjectId Id { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public NotificationChannelType Type { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime? LastUsedUtc { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class NotificationChannelCollection : EntityCollection<NotificationChannel>
{
}
