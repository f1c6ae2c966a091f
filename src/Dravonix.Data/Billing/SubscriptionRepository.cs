using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Billing;
using Dravonix.Common.Infrastructure;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Billing;

/// <summary>
/// MongoDB implementation of ISubscriptionRepository
/// </summary>
public class SubscriptionRepository : DravonixDbRepository, ISubscriptionRepository
{
    /// <summary>
    /// Initializes a new instance of the SubscriptionRepository class
    /// </summary>
    public SubscriptionRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig)
    {
    }

    /// <summary>
    /// Gets a subscription by tenant ID
    /// </summary>
    public async Task<Subscription?> GetByTenantIdAsync(string tenantId)
    {
        // TenantId is compared as a plain string here, unlike invoices, which match OwnerTenantId
        // as a DbObjectId.
        return await DbCentre.Subscriptions.Where(s=> s.TenantId == tenantId).FetchAsync();
    }

    /// <summary>
    /// Creates a new subscription
    /// </summary>
    public async Task<Subscription> CreateAsync(Subscription subscription)
    {
        // The Id is generated only when missing, and the caller's instance is updated and
        // returned.
        if (subscription.Id.IsNullOrEmpty())
        {
            subscription.Id = DbObjectId.NewId();
        }

        // CreateAsync passes true to ReplaceAsync and UpdateAsync passes false; that flag is the
        // only difference between the two.
        await DbCentre.Subscriptions.ReplaceAsync(subscription, true);
        return subscription;
    }

    /// <summary>
    /// Updates an existing subscription
    /// </summary>
    public async Task<Subscription> UpdateAsync(Subscription subscription)
    {
        await DbCentre.Subscriptions.ReplaceAsync(subscription, false);
        return subscription;
    }

    /// <summary>
    /// Deletes a subscription
    /// </summary>
    public async Task<bool> DeleteAsync(string tenantId)
    {
        // This deletes by tenant, not by subscription Id, so every subscription for the tenant is
        // removed. It returns false when nothing matched.
        var result = await DbCentre.Subscriptions.Where(s => s.TenantId == tenantId).DeleteAsync();
        return result.DeletedCount > 0;
    }

    /// <summary>
    /// Gets all subscriptions by status
    /// </summary>
    public async Task<SubscriptionCollection> GetByStatusAsync(SubscriptionStatus status)
    {
        return await DbCentre.Subscriptions
            .Where(s => s.Status == status)
            .FetchAsync<Subscription, SubscriptionCollection>(false);
    }

    /// <summary>
    /// Gets subscriptions expiring in specified number of days
    /// </summary>
    public async Task<SubscriptionCollection> GetExpiringSoonAsync(int days)
    {
        // There is no lower bound, so active subscriptions already past expiry are included too.
        // With days = 7, anything expiring up to now plus 7 days (inclusive) matches. A negative
        // value moves the cutoff into the past.
        var cutoffDate = DateTime.UtcNow.AddDays(days);
        return await DbCentre.Subscriptions
            .Where(s => s.ExpiryUtc <= cutoffDate && s.Status == SubscriptionStatus.Active)
            .FetchAsync<Subscription, SubscriptionCollection>(false);
    }
}
