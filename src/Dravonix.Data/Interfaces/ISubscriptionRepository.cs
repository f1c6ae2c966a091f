/*
 * Declares billing subscription storage keyed by a tenant id string. It covers fetch, create,
 * update and delete for each tenant, plus listings by status and by an expiry window given in
 * days.
 */
using OElite;
using Dravonix.Common.Billing;
namespace Dravonix.Data.Interfaces;

public interface ISubscriptionRepository
{
    Task<Subscription?> GetByTenantIdAsync(string tenantId);

    Task<Subscription> CreateAsync(Subscription subscription);
    Task<Subscription?> UpdateAsync(Subscription subscription);
    Task<bool> DeleteAsync(string tenantId);
    Task<SubscriptionCollection> GetByStatusAsync(SubscriptionStatus status);
    Task<SubscriptionCollection> GetExpiringSoonAsync(int days);
}
