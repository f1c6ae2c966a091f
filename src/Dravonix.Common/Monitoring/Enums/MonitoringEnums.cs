/*
 * Defines two-value enums for incident status and severity, monitor type, and notification
 * channel, trigger and delivery status.
 */
namespace Dravonix.Common.Monitoring.Enums;

public enum IncidentStatus
{
    Open,
    Resolved
}

public enum IncidentSeverity
{
    Low,
    High
}

public enum MonitorType
{
    Http,
    Ping
}

public enum NotificationChannelType
{
    Email,
    Webhook
}

public enum NotificationTrigger
{
    IncidentCreated,
    IncidentResolved
}

public enum NotificationStatus
{
    Sent,
    Failed
}
