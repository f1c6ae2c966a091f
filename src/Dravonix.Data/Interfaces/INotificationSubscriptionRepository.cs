/*
 * Declares storage for status page subscribers. It covers typed CRUD by DbObjectId, tenant-scoped
 * listings capped by maxResults (default 1000) and a lookup by email within one status page. It
 * also covers verification and unsubscribe driven by a token, search, and a subscriber count per
 * page.
 */
using OElite;
using Dravonix.Common.Monitoring;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for notification subscription data operations using OElite Framework.
/// </summary>
public interface INotificationSubscriptionRepository : IDataRepository<DravonixDbCentre>
{
    Task<NotificationSubscription?> GetByIdAsync(DbObjectId id);
    /// <summary>
    /// The new modifier hides any same-named member inherited from IDataRepository, so calls
    /// through this interface resolve to this subscription-typed signature. UpdateAsync below is
    /// declared the same way.
    /// </summary>
    new Task<NotificationSubscription> AddAsync(NotificationSubscription entity);
    new Task<NotificationSubscription> UpdateAsync(NotificationSubscription entity);
    Task<bool> DeleteAsync(DbObjectId id);
    Task<bool> ExistsAsync(DbObjectId id);

    Task<NotificationSubscriptionCollection> GetSubscriptionsForTenantAsync(
        ITenantContext tenantContext, int maxResults = 1000);
    Task<NotificationSubscriptionCollection> GetByStatusPageIdAsync(DbObjectId statusPageId,
        ITenantContext tenantContext, int maxResults = 1000);
    Task<NotificationSubscriptionCollection> GetActiveSubscriptionsAsync(
        ITenantContext tenantContext, int maxResults = 1000);
    /// <summary>
    /// Takes an email together with a status page id and a tenant context, and returns at most one
    /// subscription rather than a collection.
    /// </summary>
    Task<NotificationSubscription?> GetByEmailAsync(string email, DbObjectId statusPageId,
        ITenantContext tenantContext);

    // Subscription management operations
    Task<NotificationSubscription?> GetByUnsubscribeTokenAsync(string unsubscribeToken);
    /// <summary>
    /// The token lookups and the verify and unsubscribe operations take only the token string, with
    /// no tenant context.
    /// </summary>
    Task<NotificationSubscription?> GetByVerificationTokenAsync(string verificationToken);
    Task<bool> VerifyEmailAsync(string verificationToken);
    Task<bool> UnsubscribeAsync(string unsubscribeToken);

    // Search and filtering
    Task<NotificationSubscriptionCollection> SearchSubscribersAsync(string searchTerm,
        ITenantContext tenantContext, int maxResults = 1000);

    // Analytics and reporting
    Task<long> GetSubscriberCountByStatusPageAsync(DbObjectId statusPageId, ITenantContext tenantContext);
}
