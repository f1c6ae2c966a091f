/*
 * Holds an incident raised on a monitor for a tenant, with its status, severity, and resolution
 * time and notes. An incident whose Status is not set is Open, the first IncidentStatus value, and
 * its times default to construction in UTC.
 */
using Dravonix.Common.Monitoring.Enums;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Monitoring;

public class Incident
{
    public DbObjectId Id { get; set; }
    public DbObjectId MonitorId { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public IncidentStatus Status { get; set; }
    public IncidentSeverity Severity { get; set; }
    public DateTime? ResolvedOnUtc { get; set; }
    public string? ResolutionNotes { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class IncidentCollection : EntityCollection<Incident>
{
}
