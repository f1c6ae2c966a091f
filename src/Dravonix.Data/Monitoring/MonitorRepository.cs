/*
 * Stores and queries uptime monitor documents in MongoDB through the UptimeMonitors collection on
 * DbCentre. Single-document methods work by monitor id. Add and update both replace the whole
 * stored document: add may insert a new one, while update only overwrites one that already exists.
 * The paged query counts the matching documents first and then orders and slices them. The three
 * tenant methods each require a current tenant id, cap the result size, and restrict results to
 * monitors owned by that tenant.
 */
using System.Linq.Expressions;
using MongoDB.Driver;
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// Monitor repository for MongoDB operations.
/// </summary>
public class MonitorRepository : DravonixDbRepository, IMonitorRepository
{
    public MonitorRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
        : base(dbCentre, appConfig)
    {
    }

    #region Single Document Operations

    /// <summary>
    /// Gets a monitor by ID.
    /// </summary>
    public async Task<UptimeMonitor?> GetByIdAsync(DbObjectId id)
    {
        return await DbCentre.UptimeMonitors
            .Where(m => m.Id == id)
            .FetchAsync();
    }

    /// <summary>
    /// Adds a new monitor.
    /// </summary>
    public async Task<UptimeMonitor> AddAsync(UptimeMonitor entity)
    {
        // Only generate new ID if not already set
        if (entity.Id.IsNullOrEmpty())
        {
            // A caller-supplied id is kept, so adding the same entity twice targets the same
            // document instead of creating a duplicate.
            entity.Id = DbObjectId.NewId();
        }
        // With upsert on, this inserts when no document has this id and otherwise replaces the
        // existing one whole, so Add also works as an overwrite.
        await DbCentre.UptimeMonitors.ReplaceAsync(entity, upsert: true);
        return entity;
    }

    /// <summary>
    /// Updates an existing monitor.
    /// </summary>
    public async Task<UptimeMonitor> UpdateAsync(UptimeMonitor entity)
    {
        // The timestamp is set on the passed entity before saving, so the caller's object and the
        // stored document carry the same value.
        entity.UpdatedOnUtc = DateTime.UtcNow;
        // With upsert off, a missing id writes nothing, yet the entity is still returned as if it
        // were saved.
        await DbCentre.UptimeMonitors.ReplaceAsync(entity, upsert: false);
        return entity;
    }

    /// <summary>
    /// Deletes a monitor.
    /// </summary>
    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.UptimeMonitors
            .Where(m => m.Id == id)
            .DeleteAsync();
        // Deleting an id that matches nothing gives false rather than an error.
        return result.DeletedCount > 0;
    }

    /// <summary>
    /// Checks if a monitor exists.
    /// </summary>
    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        // Counts matches instead of fetching the document, so no monitor body is loaded just to
        // test for its presence.
        var count = await DbCentre.UptimeMonitors
            .Where(m => m.Id == id)
            .CountAsync();
        return count > 0;
    }

    #endregion

    #region Multiple Documents / Collections

    /// <summary>
    /// Gets a paginated list of monitors with optional filtering.
    /// </summary>
    public async Task<(UptimeMonitorCollection monitors, long totalCount)> GetPagedAsync(
        Expression<Func<UptimeMonitor, bool>>? filter = null,
        Func<IQueryable<UptimeMonitor>, IOrderedQueryable<UptimeMonitor>>? orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = DbCentre.UptimeMonitors;

        if (filter != null)
        {
            query = query.Where(filter);
        }

        // The count is taken after filtering but before ordering and paging, so it covers every
        // match; for example, 120 matches with pageSize 50 still report 120.
        var totalCount = await query.CountAsync();

        // Default ordering by creation date descending
        var monitors = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(m => m.CreatedOnUtc))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<UptimeMonitor, UptimeMonitorCollection>();

        // Page 3 with size 50 skips 100 documents and returns at most 50, so with 120 matches it
        // holds the last 20.
        return (monitors, totalCount);
    }

    /// <summary>
    /// Gets monitors for the current tenant.
    /// </summary>
    public async Task<UptimeMonitorCollection> GetMonitorsForTenantAsync(
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId;
        // A missing tenant fails fast here, before any query could run without the owner filter.
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Only values above the limit are lowered; smaller values pass through unchanged.
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
        {
            maxResults = QueryLimits.AbsoluteMaxLimit;
        }

        // No ordering is applied before Take, so when a tenant has more monitors than the cap,
        // this code does not fix which ones are returned.
        return await DbCentre.UptimeMonitors
            .Where(m => m.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .Take(maxResults)
            .FetchAsync<UptimeMonitor, UptimeMonitorCollection>();
    }

    /// <summary>
    /// Gets active monitors (IsEnabled = true) for the current tenant.
    /// </summary>
    public async Task<UptimeMonitorCollection> GetActiveMonitorsAsync(
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId;
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Clamped the same way as the other tenant queries, so an oversized maxResults is lowered
        // to the absolute limit.
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
        {
            maxResults = QueryLimits.AbsoluteMaxLimit;
        }

        // Disabled monitors are left out even when they belong to the tenant.
        return await DbCentre.UptimeMonitors
            .Where(m => m.IsEnabled && m.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .Take(maxResults)
            .FetchAsync<UptimeMonitor, UptimeMonitorCollection>();
    }

    /// <summary>
    /// Gets monitors by type for the current tenant.
    /// </summary>
    public async Task<UptimeMonitorCollection> GetMonitorsByTypeAsync(
        MonitorType type,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId;
        if (tenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Same cap as the other tenant queries.
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
        {
            maxResults = QueryLimits.AbsoluteMaxLimit;
        }

        // Both the type and the tenant must match; a type with no monitors in this tenant yields
        // an empty collection.
        return await DbCentre.UptimeMonitors
            .Where(m => m.MonitorType == type && m.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .Take(maxResults)
            .FetchAsync<UptimeMonitor, UptimeMonitorCollection>();
    }
    #endregion
}
