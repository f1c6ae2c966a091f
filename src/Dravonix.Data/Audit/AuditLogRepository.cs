/*
 * Stores and queries audit log records in the AuditLogs collection reached through DbCentre, with
 * database access inherited from DravonixDbRepository. Writes go through ReplaceAsync: AddAsync
 * upserts after stamping an id and a UTC time, and UpdateAsync replaces without upserting. Each
 * query method chains Where filters on DbCentre.AuditLogs, orders newest first by Timestamp unless
 * a caller supplies an order, then caps or pages the result and fetches it into a
 * DravonixAuditLogCollection. Paged methods count the filtered query before fetching a page, so
 * the reported total covers every match, not just the page. Tenant ids arrive as strings and are
 * converted to DbObjectId before they are compared with OwnerTenantId.
 */
using MongoDB.Driver;
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Audit;
using Dravonix.Common.Infrastructure;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;
using System.Linq.Expressions;

namespace Dravonix.Data.Audit;

/// <summary>
/// MongoDB implementation of audit log repository
/// </summary>
public class AuditLogRepository : DravonixDbRepository, IAuditLogRepository
{
    /// <summary>
    /// Holds no state of its own; both dependencies go straight to the base repository, which
    /// exposes DbCentre.
    /// </summary>
    public AuditLogRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) 
        : base(dbCentre, appConfig)
    {
    }

    #region Basic CRUD Operations

    public async Task<DravonixAuditLog?> GetByIdAsync(DbObjectId id)
    {
        // Filters on Id and fetches one record; the nullable return type allows for an id that
        // matches nothing.
        return await DbCentre.AuditLogs.Where(a => a.Id == id).FetchAsync();
    }

    /// <summary>
    /// Mutates and returns the same instance: an id is created only when missing, but Timestamp is
    /// always overwritten with the current UTC time, so any caller-supplied time is discarded.
    /// </summary>
    public async Task<DravonixAuditLog> AddAsync(DravonixAuditLog entity)
    {
        // Generate ID if not set
        if (entity.Id.IsNullOrEmpty())
            entity.Id = DbObjectId.NewId();

        // Ensure timestamp
        entity.Timestamp = DateTime.UtcNow;

        // With upsert enabled, a record whose Id already exists is replaced in full rather than
        // rejected, and a new Id is inserted.
        await DbCentre.AuditLogs.ReplaceAsync(entity, upsert: true);
        return entity;
    }

    public async Task<DravonixAuditLog> UpdateAsync(DravonixAuditLog entity)
    {
        // Without upsert, an entity whose Id is not stored writes nothing, yet the entity is still
        // returned. Timestamp is left as the caller set it, unlike AddAsync.
        await DbCentre.AuditLogs.ReplaceAsync(entity, upsert: false);
        return entity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.AuditLogs.Where(a => a.Id == id).DeleteAsync();
        // True when at least one record was removed; an unknown id gives false rather than an
        // exception.
        return result.DeletedCount > 0;
    }

    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        // Counts matches instead of fetching the record, so no document body is loaded.
        var count = await DbCentre.AuditLogs.Where(a => a.Id == id).CountAsync();
        return count > 0;
    }

    public async Task<long> CountAsync()
    {
        return await DbCentre.AuditLogs.CountAsync();
    }

    #endregion

    #region Paginated Query Operations

    /// <summary>
    /// Example: pageNumber 3 and pageSize 50 skip 100 records and take the next 50, records 101 to
    /// 150. With no orderBy, results come newest first by Timestamp.
    /// </summary>
    public async Task<(DravonixAuditLogCollection results, long totalCount)> GetPagedAsync(
        Expression<Func<DravonixAuditLog, bool>>? filter = null,
        Func<IQueryable<DravonixAuditLog>, IOrderedQueryable<DravonixAuditLog>>? orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        IMongoQuery<DravonixAuditLog> query = DbCentre.AuditLogs;

        if (filter != null)
            query = query.Where(filter);

        // Counted before Skip and Take are applied, so the total reflects every record matching
        // the filter.
        var totalCount = await query.CountAsync();

        var results = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(a => a.Timestamp))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        // Copies the total onto the collection as an int, alongside the long returned in the
        // tuple.
        results.TotalRecordsCount = (int)totalCount;

        return (results, totalCount);
    }

    #endregion

    #region Query Operations

    /// <summary>
    /// Only the upper bound of maxResults is clamped to QueryLimits.AbsoluteMaxLimit. A tenantId
    /// that fails to parse raises ArgumentException before any query runs.
    /// </summary>
    public async Task<DravonixAuditLogCollection> GetByTenantIdAsync(string tenantId, int maxResults = 1000)
    {
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
            throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));

        var query = DbCentre.AuditLogs
            .Where(a => a.OwnerTenantId == tenantIdValue);

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Take(maxResults)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        return results;
    }

    /// <summary>
    /// Counts every record for the tenant with no cap, unlike the fetch methods.
    /// </summary>
    public async Task<long> GetCountByTenantAsync(string tenantId)
    {
        if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
            throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));

        return await DbCentre.AuditLogs
            .Where(a => a.OwnerTenantId == tenantIdValue)
            .CountAsync();
    }

    /// <summary>
    /// Checks run in order: clamp, blank tenantId, blank userId, then tenant format, so a blank
    /// tenantId reports "required" rather than a format error. UserId is matched exactly as a
    /// string.
    /// </summary>
    public async Task<DravonixAuditLogCollection> GetByUserIdAsync(string tenantId, string userId, int maxResults = 1000)
    {
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;
        if (string.IsNullOrWhiteSpace(tenantId))
            throw new ArgumentException("Tenant ID is required", nameof(tenantId));
        if (string.IsNullOrWhiteSpace(userId))
            throw new ArgumentException("User ID is required", nameof(userId));
        if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
            throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));

        var query = DbCentre.AuditLogs
            .Where(a => a.UserId == userId && a.OwnerTenantId == tenantIdValue);

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Take(maxResults)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        return results;
    }

    /// <summary>
    /// The event type must equal the stored EventType exactly; there is no partial or
    /// case-insensitive match here.
    /// </summary>
    public async Task<DravonixAuditLogCollection> GetByEventTypeAsync(
        string tenantId, string eventType, int maxResults = 1000)
    {
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;
        if (string.IsNullOrWhiteSpace(tenantId))
            throw new ArgumentException("Tenant ID is required", nameof(tenantId));
        if (string.IsNullOrWhiteSpace(eventType))
            throw new ArgumentException("Event type is required", nameof(eventType));
        if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
            throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));

        var query = DbCentre.AuditLogs
            .Where(a => a.EventType == eventType && a.OwnerTenantId == tenantIdValue);

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Take(maxResults)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        return results;
    }

    /// <summary>
    /// Both time bounds are inclusive; a startUtc later than endUtc matches nothing. The comparison
    /// runs against Timestamp, which AddAsync sets in UTC.
    /// </summary>
    public async Task<DravonixAuditLogCollection> GetSecurityEventsAsync(
        string tenantId, DateTime startUtc, DateTime endUtc, int maxResults = 1000)
    {
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;
        if (string.IsNullOrWhiteSpace(tenantId))
            throw new ArgumentException("Tenant ID is required", nameof(tenantId));
        if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
            throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));

        var query = DbCentre.AuditLogs
            .Where(a => a.IsSecurityEvent && a.Timestamp >= startUtc && a.Timestamp <= endUtc && a.OwnerTenantId == tenantIdValue);

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Take(maxResults)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        return results;
    }

    /// <summary>
    /// The same inclusive window as GetSecurityEventsAsync, without the IsSecurityEvent condition.
    /// </summary>
    public async Task<DravonixAuditLogCollection> GetByTimeRangeAsync(
        string tenantId, DateTime startUtc, DateTime endUtc, int maxResults = 1000)
    {
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;
        if (string.IsNullOrWhiteSpace(tenantId))
            throw new ArgumentException("Tenant ID is required", nameof(tenantId));
        if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
            throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));

        var query = DbCentre.AuditLogs
            .Where(a => a.Timestamp >= startUtc && a.Timestamp <= endUtc && a.OwnerTenantId == tenantIdValue);

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Take(maxResults)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        return results;
    }

    /// <summary>
    /// The tenant-scoped form of the count-then-page pattern: the total counts all of the tenant's
    /// records, and the page is taken newest first.
    /// </summary>
    public async Task<(DravonixAuditLogCollection logs, long totalCount)> GetByTenantIdPagedAsync(
        string tenantId,
        int pageNumber = 1,
        int pageSize = 50)
    {
        if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
            throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));

        var query = DbCentre.AuditLogs
            .Where(a => a.OwnerTenantId == tenantIdValue);

        var totalCount = await query.CountAsync();

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        results.TotalRecordsCount = (int)totalCount;

        return (results, totalCount);
    }

    /// <summary>
    /// Each non-null, non-empty argument adds one condition, and all of them must hold. With every
    /// filter left null, the count and page cover the whole collection across tenants.
    /// </summary>
    public async Task<(DravonixAuditLogCollection logs, long totalCount)> SearchAuditLogsAsync(
        string? tenantId = null,
        string? userId = null,
        string? eventType = null,
        DateTime? startUtc = null,
        DateTime? endUtc = null,
        bool? isSecurityEvent = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        IMongoQuery<DravonixAuditLog> query = DbCentre.AuditLogs;

        if (!string.IsNullOrEmpty(tenantId))
        {
            // Uses an explicit conversion instead of TryParse, so a malformed tenantId is handled
            // by DbObjectId's conversion rather than by the ArgumentException raised elsewhere in
            // this class.
            var tenantIdValue = (DbObjectId)tenantId;
            query = query.Where(a => a.OwnerTenantId == tenantIdValue);
        }

        if (!string.IsNullOrEmpty(userId))
            query = query.Where(a => a.UserId == userId);

        if (!string.IsNullOrEmpty(eventType))
            query = query.Where(a => a.EventType == eventType);

        // Start and end bounds are inclusive and independent, so either one alone gives an
        // open-ended range.
        if (startUtc.HasValue)
            query = query.Where(a => a.Timestamp >= startUtc.Value);

        if (endUtc.HasValue)
            query = query.Where(a => a.Timestamp <= endUtc.Value);

        // Filters on the flag only when a value is given, so false selects non-security events
        // while null applies no filter.
        if (isSecurityEvent.HasValue)
            query = query.Where(a => a.IsSecurityEvent == isSecurityEvent.Value);

        var totalCount = await query.CountAsync();

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        results.TotalRecordsCount = (int)totalCount;

        return (results, totalCount);
    }

    /// <summary>
    /// EntityType and entityId are compared with ResourceType and ResourceId. A null or empty
    /// tenantId skips the tenant filter, so the search then spans all tenants.
    /// </summary>
    public async Task<DravonixAuditLogCollection> GetByEntityAsync(
        string entityType, string entityId, int maxResults, string tenantId)
    {
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        var query = DbCentre.AuditLogs
            .Where(a => a.ResourceType == entityType && a.ResourceId == entityId);

        if (!string.IsNullOrEmpty(tenantId))
        {
            if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
                throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));
            query = query.Where(a => a.OwnerTenantId == tenantIdValue);
        }

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Take(maxResults)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        return results;
    }

    /// <summary>
    /// As in GetByEntityAsync, the tenant filter is optional here, and an empty tenantId returns a
    /// user's records across all tenants.
    /// </summary>
    public async Task<DravonixAuditLogCollection> GetByUserAsync(
        string userId, int maxResults, string tenantId)
    {
        if (maxResults > QueryLimits.AbsoluteMaxLimit)
            maxResults = QueryLimits.AbsoluteMaxLimit;

        var query = DbCentre.AuditLogs
            .Where(a => a.UserId == userId);

        if (!string.IsNullOrEmpty(tenantId))
        {
            if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
                throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));
            query = query.Where(a => a.OwnerTenantId == tenantIdValue);
        }

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Take(maxResults)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        return results;
    }

    /// <summary>
    /// An overload with the same filters and paging as SearchAuditLogsAsync, but the tenantId is
    /// checked with TryParse, so a bad format raises ArgumentException.
    /// </summary>
    public async Task<(DravonixAuditLogCollection logs, long totalCount)> GetPagedAsync(
        string? tenantId = null,
        string? userId = null,
        string? eventType = null,
        DateTime? startUtc = null,
        DateTime? endUtc = null,
        bool? isSecurityEvent = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        IMongoQuery<DravonixAuditLog> query = DbCentre.AuditLogs;

        if (!string.IsNullOrEmpty(tenantId))
        {
            if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
                throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));
            query = query.Where(a => a.OwnerTenantId == tenantIdValue);
        }

        if (!string.IsNullOrEmpty(userId))
            query = query.Where(a => a.UserId == userId);

        if (!string.IsNullOrEmpty(eventType))
            query = query.Where(a => a.EventType == eventType);

        if (startUtc.HasValue)
            query = query.Where(a => a.Timestamp >= startUtc.Value);

        if (endUtc.HasValue)
            query = query.Where(a => a.Timestamp <= endUtc.Value);

        if (isSecurityEvent.HasValue)
            query = query.Where(a => a.IsSecurityEvent == isSecurityEvent.Value);

        var totalCount = await query.CountAsync();

        var results = await query
            .OrderByDescending(a => a.Timestamp)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<DravonixAuditLog, DravonixAuditLogCollection>();

        results.TotalRecordsCount = (int)totalCount;

        return (results, totalCount);
    }

    #endregion

    #region Archival Operations

    /// <summary>
    /// Removes records strictly older than the cutoff, since the comparison uses less-than. This
    /// method writes no copy of them anywhere, and an empty tenantId applies the cutoff to every
    /// tenant.
    /// </summary>
    public async Task<long> ArchiveOldLogsAsync(DateTime olderThanUtc, string tenantId)
    {
        var query = DbCentre.AuditLogs
            .Where(a => a.Timestamp < olderThanUtc);

        if (!string.IsNullOrEmpty(tenantId))
        {
            if (!DbObjectId.TryParse(tenantId, out var tenantIdValue))
                throw new ArgumentException("Invalid tenant ID format", nameof(tenantId));
            query = query.Where(a => a.OwnerTenantId == tenantIdValue);
        }

        var result = await query.DeleteAsync();

        // Returns the number of records removed, which is zero when none were older than the
        // cutoff.
        return result.DeletedCount;
    }

    #endregion
}
