/*
 * Stores and queries notification subscriptions in DbCentre.NotificationSubscriptions, combining
 * generic CRUD and paging with tenant-scoped lookups. Tenant-scoped methods read CurrentTenantId
 * from the supplied ITenantContext, throw InvalidOperationException when it is null, and add an
 * OwnerTenantId match to every filter. Token lookups match on the token alone. VerifyEmailAsync
 * and UnsubscribeAsync build on those lookups: they load the subscription, change flags and
 * timestamps in memory, then write the whole document back with ReplaceAsync. Unsubscribing only
 * clears IsActive, so the record stays but drops out of queries that require IsActive.
 */
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;
using OElite;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Monitoring;
using OElite.Restme.MongoDb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// Repository implementation for managing <see cref="NotificationSubscription"/> entities.
/// Implements tenant isolation and subscription management operations.
/// </summary>
public class NotificationSubscriptionRepository : DravonixDbRepository, INotificationSubscriptionRepository
{
    public NotificationSubscriptionRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
        : base(dbCentre, appConfig)
    {
    }

    public async Task<NotificationSubscription> GetByIdAsync(DbObjectId id)
    {
        return await DbCentre.NotificationSubscriptions.Where(s => s.Id == id).FetchAsync();
    }

    public async Task<NotificationSubscription> AddAsync(NotificationSubscription entity)
    {
        // A missing Id gets a fresh one before the write, so the returned entity carries the key
        // the record was stored under.
        if (entity.Id.IsNullOrEmpty())
            entity.Id = DbObjectId.NewId();

        // With upsert enabled, the write inserts when no document has this Id and replaces the
        // whole document when one does, so AddAsync with an existing Id overwrites it.
        await DbCentre.NotificationSubscriptions.ReplaceAsync(entity, upsert: true);
        return entity;
    }

    public async Task<NotificationSubscription> UpdateAsync(NotificationSubscription entity)
    {
        // Replaces the stored document wholesale with the entity; UpdatedOnUtc is left as the
        // caller set it, unlike in VerifyEmailAsync and UnsubscribeAsync.
        await DbCentre.NotificationSubscriptions.ReplaceAsync(entity);
        return entity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.NotificationSubscriptions.Where(s => s.Id == id).DeleteAsync();
        // True only if a document with the Id was removed; an unknown Id gives false rather than
        // an error.
        return result.DeletedCount > 0;
    }

    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        var count = await DbCentre.NotificationSubscriptions.Where(s => s.Id == id).CountAsync();
        return count > 0;
    }

    public async Task<long> CountAsync()
    {
        // Counts across all tenants, with no OwnerTenantId filter.
        return await DbCentre.NotificationSubscriptions.CountAsync();
    }

    public async Task<(NotificationSubscriptionCollection Items, long TotalCount)> GetPagedAsync(
        Expression<Func<NotificationSubscription, bool>> filter = null,
        Func<IQueryable<NotificationSubscription>, IOrderedQueryable<NotificationSubscription>> orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        // Not tenant-scoped; any tenant restriction has to arrive through filter.
        var query = DbCentre.NotificationSubscriptions;

        if (filter != null)
            query = query.Where(filter);

        // Counted after the filter but before paging, so the total covers every match, not just
        // the returned page.
        var totalCount = await query.CountAsync();

        // Without a caller ordering, the newest CreatedOnUtc comes first. Skip is (pageNumber - 1)
        // * pageSize, so page 3 with size 50 skips 100 and takes items 101 to 150.
        var items = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(s => s.CreatedOnUtc))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<NotificationSubscription, NotificationSubscriptionCollection>();

        return (items, totalCount);
    }

    public async Task<NotificationSubscriptionCollection> GetSubscriptionsForTenantAsync(ITenantContext tenantContext, int maxResults = 1000)
    {
        // The null-coalescing throw makes a set tenant a precondition, so a missing tenant never
        // reaches an unfiltered query.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // Apply a hard upper limit to prevent excessive data retrieval
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // Returns active and inactive subscriptions alike, newest first, capped at maxResults.
        return await DbCentre.NotificationSubscriptions
            .Where(s => s.OwnerTenantId == tenantId)
            .OrderByDescending(s => s.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<NotificationSubscription, NotificationSubscriptionCollection>();
    }

    public async Task<NotificationSubscriptionCollection> GetByStatusPageIdAsync(DbObjectId statusPageId, ITenantContext tenantContext, int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // Apply a hard upper limit to prevent excessive data retrieval
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // A status page Id owned by another tenant yields an empty collection, because both
        // conditions must hold.
        return await DbCentre.NotificationSubscriptions
            .Where(s => s.IsActive && s.StatusPageId == statusPageId && s.OwnerTenantId == tenantId)
            .OrderByDescending(s => s.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<NotificationSubscription, NotificationSubscriptionCollection>();
    }

    public async Task<NotificationSubscriptionCollection> GetActiveSubscriptionsAsync(ITenantContext tenantContext, int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // Apply a hard upper limit to prevent excessive data retrieval
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // Differs from GetSubscriptionsForTenantAsync only by requiring IsActive.
        return await DbCentre.NotificationSubscriptions
            .Where(s => s.IsActive && s.OwnerTenantId == tenantId)
            .OrderByDescending(s => s.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<NotificationSubscription, NotificationSubscriptionCollection>();
    }

    public async Task<NotificationSubscription> GetByEmailAsync(string email, DbObjectId statusPageId, ITenantContext tenantContext)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // Has no IsActive condition, so an unsubscribed record for this email and page is still
        // returned. Email is compared exactly as stored.
        return await DbCentre.NotificationSubscriptions
            .Where(s => s.Email == email && s.StatusPageId == statusPageId && s.OwnerTenantId == tenantId)
            .FetchAsync();
    }

    public async Task<NotificationSubscription> GetByUnsubscribeTokenAsync(string unsubscribeToken)
    {
        // The token alone identifies the subscription; no tenant context is involved.
        return await DbCentre.NotificationSubscriptions
            .Where(s => s.UnsubscribeToken == unsubscribeToken)
            .FetchAsync();
    }

    public async Task<NotificationSubscription> GetByVerificationTokenAsync(string verificationToken)
    {
        return await DbCentre.NotificationSubscriptions
            .Where(s => s.EmailVerificationToken == verificationToken)
            .FetchAsync();
    }

    public async Task<bool> VerifyEmailAsync(string verificationToken)
    {
        // Returns false when no subscription holds the token; otherwise marks it verified, stamps
        // both times and saves.
        var subscription = await GetByVerificationTokenAsync(verificationToken);
        if (subscription == null)
            return false;

        subscription.IsEmailVerified = true;
        subscription.EmailVerifiedOnUtc = DateTime.UtcNow;
        subscription.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.NotificationSubscriptions.ReplaceAsync(subscription);
        return true;
    }

    public async Task<bool> UnsubscribeAsync(string unsubscribeToken)
    {
        var subscription = await GetByUnsubscribeTokenAsync(unsubscribeToken);
        if (subscription == null)
            return false;

        // Deactivates rather than deletes, so the subscription can still be found by Id or token.
        subscription.IsActive = false;
        subscription.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.NotificationSubscriptions.ReplaceAsync(subscription);
        return true;
    }

    /// <summary>
    /// The database fetch takes up to AbsoluteMaxLimit tenant records with no ordering, so matching
    /// happens only within that set. A record matches if its Email, Name or PhoneNumber contains
    /// searchTerm case-insensitively, and null fields are skipped. Newest-first ordering and the
    /// maxResults cap come after filtering: with maxResults 20 and 35 matches, the 20 most recent
    /// matches are returned.
    /// </summary>
    public async Task<NotificationSubscriptionCollection> SearchSubscribersAsync(string searchTerm, ITenantContext tenantContext, int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // Apply a hard upper limit to prevent excessive data retrieval
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // Fetch a bounded set per tenant first, then apply the search filter in-memory.
        var subscriptions = await DbCentre.NotificationSubscriptions
            .Where(s => s.OwnerTenantId == tenantId)
            .Take(QueryLimits.AbsoluteMaxLimit)
            .FetchAsync<NotificationSubscription, NotificationSubscriptionCollection>();

        // Apply search filter in-memory and respect the maxResults constraint
        var filteredResults = subscriptions
            .Where(s => (s.Email != null && s.Email.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) ||
                        (s.Name != null && s.Name.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) ||
                        (s.PhoneNumber != null && s.PhoneNumber.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)))
            .OrderByDescending(s => s.CreatedOnUtc)
            .Take(maxResults)
            .ToList();

        // Copies the list into a NotificationSubscriptionCollection so callers get the same type
        // as the other queries.
        var result = new NotificationSubscriptionCollection();
        result.AddRange(filteredResults);
        return result;
    }

    public async Task<long> GetSubscriberCountByStatusPageAsync(DbObjectId statusPageId, ITenantContext tenantContext)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // Counts only active subscriptions. This is the set that GetByStatusPageIdAsync returns,
        // without its maxResults cap.
        return await DbCentre.NotificationSubscriptions
            .Where(s => s.StatusPageId == statusPageId && s.IsActive && s.OwnerTenantId == tenantId)
            .CountAsync();
    }

}
