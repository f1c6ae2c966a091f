/*
 * Holds a tenant's approval gate with a flag showing whether it is pending; the collection lists
 * gates.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Workflows;

public class ApprovalGate
{
    public DbObjectId Id { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public bool IsPending { get; set; }
}

public class ApprovalGateCollection : EntityCollection<ApprovalGate>
{
}
