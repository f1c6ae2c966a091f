/*
 * Holds one audit entry: its time, tenant, user, event type, a security-event flag, and the type
 * and id of the resource involved. Timestamp has no default, so it must be set.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Audit;

public class DravonixAuditLog
{
    public DbObjectId Id { get; set; }
    public DateTime Timestamp { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public string? UserId { get; set; }
    public string? EventType { get; set; }
    public bool IsSecurityEvent { get; set; }
    public string? ResourceType { get; set; }
    public string? ResourceId { get; set; }
}

public class DravonixAuditLogCollection : EntityCollection<DravonixAuditLog>
{
}
