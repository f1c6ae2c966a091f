/*
 * Declares approval-gate storage on top of IDataRepository. A gate is addressed by a string id
 * rather than a DbObjectId.
 */
using OElite;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Workflows;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

public interface IApprovalGateRepository : IDataRepository<DravonixDbCentre>
{
    Task<ApprovalGate> CreateApprovalGateAsync(ApprovalGate gate);
    Task<ApprovalGate?> GetApprovalGateByIdAsync(string gateId);
    Task<ApprovalGateCollection> GetAllPendingApprovalGatesAsync();
    /// <summary>
    /// This overload is scoped to a tenant, while the one above takes no tenant context.
    /// </summary>
    Task<ApprovalGateCollection> GetAllPendingApprovalGatesAsync(ITenantContext tenantContext);
    Task<ApprovalGate?> UpdateApprovalGateAsync(ApprovalGate gate);
}
