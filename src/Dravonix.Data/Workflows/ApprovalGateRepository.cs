/*
 * Stores and reads workflow approval gates through DbCentre.ApprovalGates. Both pending-gate
 * queries share one helper, and the tenant overload narrows the query by OwnerTenantId before
 * handing it over.
 */
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Workflows;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Workflows;

/// <summary>
/// Repository implementation for workflow approval gates
/// </summary>
public class ApprovalGateRepository : DravonixDbRepository, IApprovalGateRepository
{
    public ApprovalGateRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig) { }

    public async Task<ApprovalGate> CreateApprovalGateAsync(ApprovalGate gate)
    {
        // Only a null or empty id is replaced with a new one; a caller-supplied id is kept and
        // written as given.
        if (gate.Id.IsNullOrEmpty())
            gate.Id = DbObjectId.NewId();

        await DbCentre.ApprovalGates.ReplaceAsync(gate, true);
        return gate;
    }

    public async Task<ApprovalGate?> GetApprovalGateByIdAsync(string gateId)
        => await DbCentre.ApprovalGates.Where(g => g.Id == DbObjectId.Parse(gateId)).FetchAsync();

    public async Task<ApprovalGateCollection> GetAllPendingApprovalGatesAsync()
        => await FetchPendingAsync(DbCentre.ApprovalGates);

    public async Task<ApprovalGateCollection> GetAllPendingApprovalGatesAsync(ITenantContext tenantContext)
    {
        // A missing tenant throws instead of falling back to the unscoped overload, so this path
        // only returns the current tenant's gates.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        return await FetchPendingAsync(DbCentre.ApprovalGates.Where(g => g.OwnerTenantId == tenantId));
    }

    public async Task<ApprovalGate?> UpdateApprovalGateAsync(ApprovalGate gate)
    {
        // An unknown id returns null without writing, so the ReplaceAsync below only runs for a
        // gate whose id already matches a stored one.
        if (await DbCentre.ApprovalGates.Where(g => g.Id == gate.Id).CountAsync() == 0)
            return null;

        await DbCentre.ApprovalGates.ReplaceAsync(gate, false);
        return gate;
    }

    /// <summary>
    /// Results past QueryLimits.AbsoluteMaxLimit are dropped without notice, so callers get at most
    /// that many pending gates.
    /// </summary>
    private static async Task<ApprovalGateCollection> FetchPendingAsync(IMongoQuery<ApprovalGate> gates)
        => await gates.Where(g => g.IsPending)
                      .Take(QueryLimits.AbsoluteMaxLimit)
                      .FetchAsync<ApprovalGate, ApprovalGateCollection>();
}
