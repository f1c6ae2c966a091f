/*
 * Stores and reads notification channels through the DbCentre.NotificationChannels collection. It
 * covers plain operations by id, paged listing with an optional filter and ordering, and reads
 * scoped to one tenant, which take the tenant from an ITenantContext and cap the result size.
 * Writes go through ReplaceAsync: adds allow an upsert and updates do not. UpdateLastUsedAsync
 * loads a channel, sets its timestamps and writes the whole document back.
 */
using System.Linq.Expressions;
using OElite;
using MongoDB.Driver;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// MongoDB implementation of INotificationChannelRepository
/// Handles CRUD operations for notification channels
/// </summary>
public class NotificationChannelRepository : DravonixDbRepository, INotificationChannelRepository
{
    public NotificationChannelRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
        : base(dbCentre, appConfig)
    {
    }

    public async Task<NotificationChannel?> GetByIdAsync(DbObjectId id)
    {
        return await DbCentre.NotificationChannels
            .Where(n => n.Id == id)
            .FetchAsync();
    }

    /// <summary>
    /// Returns the same instance it was given, with its Id filled in when it had none, so callers
    /// can read the stored key from it.
    /// </summary>
    public async Task<NotificationChannel> AddAsync(NotificationChannel entity)
    {
        // Ensure ID is set
        if (entity.Id.IsNullOrEmpty())
        {
            // A fresh Id is needed because ReplaceAsync matches on the entity's key; with upsert
            // enabled, an unmatched key leads to an insert.
            entity.Id = DbObjectId.NewId();
        }

        await DbCentre.NotificationChannels
            .ReplaceAsync(entity, upsert: true);
        return entity;
    }

    public async Task<NotificationChannel> UpdateAsync(NotificationChannel entity)
    {
        // The timestamp is stamped here, so any UpdatedOnUtc set by the caller is overwritten.
        // With upsert off, an entity whose Id is not stored is not inserted.
        entity.UpdatedOnUtc = DateTime.UtcNow;

        await DbCentre.NotificationChannels
            .ReplaceAsync(entity, upsert: false);
        return entity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.NotificationChannels
            .Where(n => n.Id == id)
            .DeleteAsync();
        // True when at least one document matched the id and was removed.
        return result.DeletedCount > 0;
    }

    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        var count = await DbCentre.NotificationChannels
            .Where(n => n.Id == id)
            .CountAsync();
        return count > 0;
    }

    public async Task<long> CountAsync()
    {
        return await DbCentre.NotificationChannels.CountAsync();
    }

    public async Task<(NotificationChannelCollection Items, long TotalCount)> GetPagedAsync(
        Expression<Func<NotificationChannel, bool>>? filter = null,
        Func<IQueryable<NotificationChannel>, IOrderedQueryable<NotificationChannel>>? orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = DbCentre.NotificationChannels;

        if (filter != null)
            query = query.Where(filter);

        // The total is counted on the filtered query before ordering and paging, so it reflects
        // every match rather than the size of the returned page.
        var totalCount = await query.CountAsync();

        // With no orderBy, the newest channels by CreatedOnUtc come first. Paging is 1-based:
        // pageNumber 3 with pageSize 50 skips 100 items and takes the next 50.
        var items = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(n => n.CreatedOnUtc))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<NotificationChannel, NotificationChannelCollection>();

        return (items, totalCount);
    }

    #region Tenant-Scoped Queries

    /// <summary>
    /// Get notification channels for tenant
    /// </summary>
    public async Task<NotificationChannelCollection> GetChannelsForTenantAsync(ITenantContext tenantContext, int maxResults = 100)
    {
        var tenantId = tenantContext.CurrentTenantId;
        // Fails fast when no tenant is set, so these reads never run without an owner filter.
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // The limit is lowered only when it is above QueryLimits.AbsoluteMaxLimit. Smaller values,
        // such as the default 100 when it is under the cap, pass through unchanged.
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
        {
            maxResults = QueryLimits.AbsoluteMaxLimit;
        }

        return await DbCentre.NotificationChannels
            .Where(n => n.OwnerTenantId == tenantId.Value)
            .Take(maxResults)
            .FetchAsync<NotificationChannel, NotificationChannelCollection>();
    }

    /// <summary>
    /// Get channels by type for tenant
    /// </summary>
    public async Task<NotificationChannelCollection> GetChannelsByTypeAsync(NotificationChannelType type,
        ITenantContext tenantContext, int maxResults = 100)
    {
        var tenantId = tenantContext.CurrentTenantId;
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        if (maxResults > QueryLimits.AbsoluteMaxLimit)
        {
            maxResults = QueryLimits.AbsoluteMaxLimit;
        }

        // Both the type and the owning tenant must match.
        return await DbCentre.NotificationChannels
            .Where(n => n.Type == type && n.OwnerTenantId == tenantId.Value)
            .Take(maxResults)
            .FetchAsync<NotificationChannel, NotificationChannelCollection>();
    }

    /// <summary>
    /// Get active channels for tenant
    /// </summary>
    public async Task<NotificationChannelCollection> GetActiveChannelsAsync(ITenantContext tenantContext,
        int maxResults = 100)
    {
        var tenantId = tenantContext.CurrentTenantId;
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        if (maxResults > QueryLimits.AbsoluteMaxLimit)
        {
            maxResults = QueryLimits.AbsoluteMaxLimit;
        }

        // Only enabled channels owned by the current tenant are returned. The query applies no
        // ordering, so which channels fall inside maxResults is not defined.
        return await DbCentre.NotificationChannels
            .Where(n => n.IsEnabled && n.OwnerTenantId == tenantId.Value)
            .Take(maxResults)
            .FetchAsync<NotificationChannel, NotificationChannelCollection>();
    }

    #endregion

    #region Usage Tracking

    /// <summary>
    /// Update last used timestamp for a channel
    /// </summary>
    public async Task<bool> UpdateLastUsedAsync(DbObjectId channelId, DateTime lastUsed)
    {
        var channel = await DbCentre.NotificationChannels
            .Where(n => n.Id == channelId)
            .FetchAsync();

        // False tells the caller that no channel has that id, and nothing is written.
        if (channel == null)
        {
            return false;
        }

        // LastUsedUtc takes the caller's value, while UpdatedOnUtc takes the current UTC time. The
        // full document is then replaced, with upsert off.
        channel.LastUsedUtc = lastUsed;
        channel.UpdatedOnUtc = DateTime.UtcNow;

        await DbCentre.NotificationChannels
            .ReplaceAsync(channel, upsert: false);

        return true;
    }

    #endregion
}
