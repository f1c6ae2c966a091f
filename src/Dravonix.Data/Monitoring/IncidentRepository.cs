using MongoDB.Driver;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Configuration;
using OElite;
using OElite.Restme.MongoDb;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// Repository for Incident management.
/// Handles CRUD operations and tenant-aware queries for incidents.
/// </summary>
public class IncidentRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : DravonixDbRepository(dbCentre, appConfig), IIncidentRepository
{
    #region Basic CRUD

    /// <summary>
    /// Gets an incident by ID.
    /// </summary>
    public async Task<Incident?> GetByIdAsync(DbObjectId id)
    {
        // Matches on id alone, with no tenant filter.
        return await DbCentre.Incidents.Where(i => i.Id == id).FetchAsync();
    }

    /// <summary>
    /// Adds a new incident.
    /// </summary>
    public async Task<Incident> AddAsync(Incident entity)
    {
        // An id is assigned before the write so the stored document and the returned entity carry
        // the same id.
        if (entity.Id.IsNullOrEmpty())
        {
            entity.Id = DbObjectId.NewId();
        }

        await DbCentre.Incidents.ReplaceAsync(entity);
        return entity;
    }

    /// <summary>
    /// Updates an existing incident.
    /// </summary>
    public async Task<Incident> UpdateAsync(Incident entity)
    {
        // The timestamp is set before the replace so the stored copy carries it. With upsert off,
        // an id that matches nothing writes nothing.
        entity.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.Incidents.ReplaceAsync(entity, upsert: false);
        return entity;
    }

    /// <summary>
    /// Deletes an incident by ID.
    /// </summary>
    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        // True only when a document was actually removed. An unknown id returns false rather than
        // throwing.
        var result = await DbCentre.Incidents.Where(i => i.Id == id).DeleteAsync();
        return result.DeletedCount > 0;
    }

    /// <summary>
    /// Checks if an incident exists.
    /// </summary>
    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        var count = await DbCentre.Incidents.Where(i => i.Id == id).CountAsync();
        return count > 0;
    }

    /// <summary>
    /// Gets the total count of incidents.
    /// </summary>
    public async Task<long> CountAsync()
    {
        return await DbCentre.Incidents.CountAsync();
    }

    /// <summary>
    /// Gets incidents with pagination.
    /// </summary>
    public async Task<(IncidentCollection incidents, long totalCount)> GetPagedAsync(
        System.Linq.Expressions.Expression<Func<Incident, bool>>? filter = null,
        Func<IQueryable<Incident>, IOrderedQueryable<Incident>>? orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        var query = DbCentre.Incidents;

        if (filter != null)
            query = query.Where(filter);

        // The count is taken on the filtered query before Skip/Take, so it is the total number of
        // matches across all pages, not the size of this page.
        var totalCount = await query.CountAsync();

        // pageNumber is 1-based: page 3 with pageSize 50 skips 100 and returns items 101–150. With
        // no orderBy, the newest CreatedOnUtc comes first.
        var incidents = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(i => i.CreatedOnUtc))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<Incident, IncidentCollection>();

        return (incidents, totalCount);
    }

    #endregion

    #region Tenant-Specific Queries

    /// <summary>
    /// Gets open incidents for the authenticated tenant.
    /// </summary>
    public async Task<IncidentCollection> GetOpenIncidentsAsync(
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        // Every tenant query throws when no tenant is set instead of running without the
        // OwnerTenantId filter.
        var currentTenantId = tenantContext.CurrentTenantId;
        if (currentTenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Enforce max result limit (safety: never return more than 100k records)
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // "Open" means any status other than Resolved, so this returns the same set as
        // GetActiveIncidentsAsync.
        var incidents = await DbCentre.Incidents
            .Where(i => i.Status != IncidentStatus.Resolved &&
                       i.OwnerTenantId == currentTenantId.Value)
            .OrderByDescending(i => i.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<Incident, IncidentCollection>();

        return incidents;
    }

    /// <summary>
    /// Gets incidents for a specific monitor (with tenant isolation).
    /// </summary>
    public async Task<IncidentCollection> GetIncidentsForMonitorAsync(
        DbObjectId monitorId,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var currentTenantId = tenantContext.CurrentTenantId;
        if (currentTenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Enforce max result limit (safety: never return more than 100k records)
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // Same filter and order as GetByMonitorIdAsync. Only incidents of this monitor that the
        // current tenant owns are returned.
        var incidents = await DbCentre.Incidents
            .Where(i => i.MonitorId == monitorId &&
                       i.OwnerTenantId == currentTenantId.Value)
            .OrderByDescending(i => i.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<Incident, IncidentCollection>();

        return incidents;
    }

    /// <summary>
    /// Gets incidents by status (with tenant isolation).
    /// </summary>
    public async Task<IncidentCollection> GetIncidentsByStatusAsync(
        IncidentStatus status,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var currentTenantId = tenantContext.CurrentTenantId;
        if (currentTenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Enforce max result limit (safety: never return more than 100k records)
        // When no specific results are passed from client, we must cap at max to prevent CPU/heap overload
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // The maxResults clamp only lowers values above the limit. Smaller values pass through
        // unchanged.
        var incidents = await DbCentre.Incidents
            .Where(i => i.Status == status &&
                       i.OwnerTenantId == currentTenantId.Value)
            .OrderByDescending(i => i.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<Incident, IncidentCollection>();

        return incidents;
    }

    /// <summary>
    /// Updates incident status (for acknowledge, escalate operations).
    /// </summary>
    public async Task<bool> UpdateIncidentStatusAsync(DbObjectId incidentId, IncidentStatus status)
    {
        // Looks up by id alone, with no tenant filter, then replaces the whole document with the
        // changed copy.
        var incident = await DbCentre.Incidents
            .Where(i => i.Id == incidentId)
            .FetchAsync();

        // An unknown id returns false and writes nothing.
        if (incident == null)
            return false;

        incident.Status = status;
        incident.UpdatedOnUtc = DateTime.UtcNow;

        await DbCentre.Incidents.ReplaceAsync(incident, upsert: false);
        return true;
    }

    /// <summary>
    /// Resolves an incident with optional resolution notes.
    /// </summary>
    public async Task<bool> ResolveIncidentAsync(DbObjectId incidentId, string? resolutionNotes)
    {
        var incident = await DbCentre.Incidents
            .Where(i => i.Id == incidentId)
            .FetchAsync();

        if (incident == null)
            return false;

        // Null notes are stored as null and replace any earlier notes. ResolvedOnUtc and
        // UpdatedOnUtc come from separate clock reads and can differ slightly.
        incident.Status = IncidentStatus.Resolved;
        incident.ResolvedOnUtc = DateTime.UtcNow;
        incident.ResolutionNotes = resolutionNotes;
        incident.UpdatedOnUtc = DateTime.UtcNow;

        // Upsert is off, so an incident deleted between the fetch and this write is not recreated.
        await DbCentre.Incidents.ReplaceAsync(incident, upsert: false);
        return true;
    }

    #endregion

    #region Tenant-Aware Queries

    /// <summary>
    /// Gets incidents by monitor ID (tenant-aware).
    /// </summary>
    public async Task<IncidentCollection> GetByMonitorIdAsync(DbObjectId monitorId, ITenantContext tenantContext, int maxResults = 1000)
    {
        var currentTenantId = tenantContext.CurrentTenantId;
        if (currentTenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Enforce max result limit (safety: never return more than 100k records)
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // The cap runs after the newest-first sort, so maxResults 10 gives the 10 most recently
        // created incidents.
        var incidents = await DbCentre.Incidents
            .Where(i => i.MonitorId == monitorId && i.OwnerTenantId == currentTenantId.Value)
            .OrderByDescending(i => i.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<Incident, IncidentCollection>();

        return incidents;
    }

    /// <summary>
    /// Gets active incidents (tenant-aware).
    /// </summary>
    public async Task<IncidentCollection> GetActiveIncidentsAsync(ITenantContext tenantContext, int maxResults = 1000)
    {
        var currentTenantId = tenantContext.CurrentTenantId;
        if (currentTenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Enforce max result limit (safety: never return more than 100k records)
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // Any non-Resolved status counts as active.
        var incidents = await DbCentre.Incidents
            .Where(i => i.Status != IncidentStatus.Resolved && i.OwnerTenantId == currentTenantId.Value)
            .OrderByDescending(i => i.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<Incident, IncidentCollection>();

        return incidents;
    }

    /// <summary>
    /// Gets incidents by severity (tenant-aware).
    /// </summary>
    public async Task<IncidentCollection> GetBySeverityAsync(IncidentSeverity severity, ITenantContext tenantContext, int maxResults = 1000)
    {
        var currentTenantId = tenantContext.CurrentTenantId;
        if (currentTenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Enforce max result limit (safety: never return more than 100k records)
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        var incidents = await DbCentre.Incidents
            .Where(i => i.Severity == severity && i.OwnerTenantId == currentTenantId.Value)
            .OrderByDescending(i => i.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<Incident, IncidentCollection>();

        return incidents;
    }

    /// <summary>
    /// Gets recent incidents by date range (tenant-aware).
    /// </summary>
    public async Task<IncidentCollection> GetByDateRangeAsync(DateTime startDate, DateTime endDate, ITenantContext tenantContext, int maxResults = 1000)
    {
        var currentTenantId = tenantContext.CurrentTenantId;
        if (currentTenantId == null)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        // Enforce max result limit (safety: never return more than 100k records)
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        // Both ends are inclusive and compared with CreatedOnUtc, so the bounds should be UTC. A
        // startDate after endDate matches nothing.
        var incidents = await DbCentre.Incidents
            .Where(i => i.CreatedOnUtc >= startDate &&
                       i.CreatedOnUtc <= endDate &&
                       i.OwnerTenantId == currentTenantId.Value)
            .OrderByDescending(i => i.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<Incident, IncidentCollection>();

        return incidents;
    }

    #endregion
}
