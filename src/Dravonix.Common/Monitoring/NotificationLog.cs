/*
 * Records one notification for a subscription: the trigger, whether it was Sent or Failed, and
 * when; the collection lists these entries.
 */
using Dravonix.Common.Monitoring.Enums;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Monitoring;

public class NotificationLog
{
    public DbObjectId Id { get; set; }
    public DbObjectId SubscriptionId { get; set; }
    public NotificationTrigger Trigger { get; set; }
    public NotificationStatus Status { get; set; }
    public DateTime SentAt { get; set; }
}

public class NotificationLogCollection : EntityCollection<NotificationLog>
{
}
