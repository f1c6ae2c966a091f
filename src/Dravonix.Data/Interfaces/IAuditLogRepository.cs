using OElite;
using OElite.Data;
using Dravonix.Common.Audit;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for audit log persistence
/// </summary>
public interface IAuditLogRepository : IDataRepository<DravonixDbCentre>
{
    /// <summary>
    /// Adds a new audit log entry to the repository
    /// </summary>
    Task<DravonixAuditLog> AddAsync(DravonixAuditLog auditLog);

    /// <summary>
    /// Updates an existing audit log entry
    /// </summary>
    Task<DravonixAuditLog> UpdateAsync(DravonixAuditLog auditLog);
    

    /// <summary>
    /// Deletes a specific audit log entry by its identifier
    /// </summary>
    /// <param name="id">The identifier of the audit log to be deleted</param>
    /// <returns>True if the deletion was successful, otherwise false</returns>
    Task<bool> DeleteAsync(DbObjectId id);
    
    /// <summary>
    /// Gets audit logs by tenant ID with pagination
    /// </summary>
    Task<DravonixAuditLogCollection> GetByTenantIdAsync(string tenantId, int maxResults = 1000);

    /// <summary>
    /// Gets audit logs by tenant and user ID
    /// </summary>
    Task<DravonixAuditLogCollection> GetByUserIdAsync(string tenantId, string userId, int maxResults = 1000);

    /// <summary>
    /// Gets audit logs by event type
    /// </summary>
    Task<DravonixAuditLogCollection> GetByEventTypeAsync(string tenantId, string eventType, int maxResults = 1000);

    /// <summary>
    /// Gets security-critical audit logs within a time range
    /// </summary>
    Task<DravonixAuditLogCollection> GetSecurityEventsAsync(string tenantId, DateTime startUtc, DateTime endUtc, int maxResults = 1000);

    /// <summary>
    /// Gets audit logs within a time range
    /// </summary>
    Task<DravonixAuditLogCollection> GetByTimeRangeAsync(string tenantId, DateTime startUtc, DateTime endUtc, int maxResults = 1000);

    /// <summary>
    /// Gets the count of audit logs for a tenant
    /// </summary>
    Task<long> GetCountByTenantAsync(string tenantId);

    /// <summary>
    /// Gets a specific audit log by ID
    /// </summary>
    Task<DravonixAuditLog> GetByIdAsync(DbObjectId id);

    /// <summary>
    /// Archives old audit logs (moves to archive collection)
    /// </summary>
    Task<long> ArchiveOldLogsAsync(DateTime olderThanUtc, string tenantId);
    /// <summary>
    /// The tuple pairs one page with the total match count, from which callers derive page totals.
    /// For example, totalCount 120 with the default pageSize of 50 gives 3 pages, the last holding
    /// 20. pageNumber defaults to 1.
    /// </summary>
    Task<(DravonixAuditLogCollection logs, long totalCount)> GetByTenantIdPagedAsync(string tenantId, int pageNumber = 1, int pageSize = 50);
    /// <summary>
    /// tenantId is nullable here, while GetByTenantIdPagedAsync requires it. GetPagedAsync declares
    /// the identical parameter list. Neither method has a default body, unlike CreateAsync, so
    /// every implementation must provide both.
    /// </summary>
    Task<(DravonixAuditLogCollection logs, long totalCount)> SearchAuditLogsAsync(
        string? tenantId = null,
        string? userId = null,
        string? eventType = null,
        DateTime? startUtc = null,
        DateTime? endUtc = null,
        bool? isSecurityEvent = null,
        int pageNumber = 1,
        int pageSize = 50);
    /// <summary>
    /// Gets audit logs by entity type and ID
    /// </summary>
    Task<DravonixAuditLogCollection> GetByEntityAsync(string entityType, string entityId, int maxResults, string? tenantId);

    /// <summary>
    /// Gets audit logs by user ID
    /// </summary>
    Task<DravonixAuditLogCollection> GetByUserAsync(string userId, int maxResults, string? tenantId);

    /// <summary>
    /// Gets paged audit logs with optional tenant filter
    /// </summary>
    Task<(DravonixAuditLogCollection logs, long totalCount)> GetPagedAsync(
        string? tenantId = null,
        string? userId = null,
        string? eventType = null,
        DateTime? startUtc = null,
        DateTime? endUtc = null,
        bool? isSecurityEvent = null,
        int pageNumber = 1,
        int pageSize = 50);
    /// <summary>
    /// Creates a new audit log entry (alias for AddAsync)
    /// </summary>
    Task<DravonixAuditLog> CreateAsync(DravonixAuditLog auditLog) => AddAsync(auditLog);
}
