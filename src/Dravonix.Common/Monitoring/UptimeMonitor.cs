/*
 * Holds uptime monitors, each with an owner tenant, an Http or Ping type and an enabled flag, and
 * check results, each tied to a monitor and a tenant. A check result's CheckedAtUtc has no
 * default, unlike the monitor's times. Each type has its own collection type.
 */
using Dravonix.Common.Monitoring.Enums;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Monitoring;

public class UptimeMonitor
{
    public DbObjectId Id { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public MonitorType MonitorType { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class UptimeMonitorCollection : EntityCollection<UptimeMonitor>
{
}

public class UptimeCheckResult
{
    public DbObjectId Id { get; set; }
    public DbObjectId MonitorId { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DateTime CheckedAtUtc { get; set; }
}

public class UptimeCheckResultCollection : EntityCollection<UptimeCheckResult>
{
}
