/*
 * Holds a tenant's notification template: name, description, subject and body, tags, the channel
 * type and trigger it belongs to, active and system flags, a usage count with its last use time,
 * and creation and update times that default to construction in UTC. The collection type lists
 * templates.
 */
using Dravonix.Common.Monitoring.Enums;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Monitoring;

public class NotificationTemplate
{
    public DbObjectId Id { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? Subject { get; set; }
    public string? Body { get; set; }
    public List<string> Tags { get; set; } = [];
    public NotificationChannelType ChannelType { get; set; }
    public NotificationTrigger Trigger { get; set; }
    public bool IsActive { get; set; }
    public bool IsSystem { get; set; }
    public long UsageCount { get; set; }
    public DateTime? LastUsedUtc { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class NotificationTemplateCollection : EntityCollection<NotificationTemplate>
{
}
