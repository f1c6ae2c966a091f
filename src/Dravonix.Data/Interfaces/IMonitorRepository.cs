using OElite;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Tenants;
using Dravonix.Common.Monitoring.Enums;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for uptime monitor data operations using OElite Framework.
/// Provides tenant-isolated data access for uptime monitoring using MongoDB C# driver directly.
/// </summary>
public interface IMonitorRepository : IDataRepository<DravonixDbCentre>
{
    /// <summary>
    /// Gets an uptime monitor by its unique identifier
    /// </summary>
    /// <param name="id">Monitor ID</param>
    /// <returns>Uptime monitor if found, null otherwise</returns>
    Task<UptimeMonitor?> GetByIdAsync(DbObjectId id);
    
    /// <summary>
    /// Creates a new uptime monitor
    /// </summary>
    /// <param name="monitor">The uptime monitor to create</param>
    /// <returns>Created uptime monitor with generated ID</returns>
    Task<UptimeMonitor> AddAsync(UptimeMonitor monitor);
    
    /// <summary>
    /// Updates an existing uptime monitor
    /// </summary>
    /// <param name="monitor">The uptime monitor to update</param>
    /// <returns>Updated uptime monitor</returns>
    Task<UptimeMonitor> UpdateAsync(UptimeMonitor monitor);
    
    /// <summary>
    /// Deletes an uptime monitor by ID
    /// </summary>
    /// <param name="id">Monitor ID</param>
    /// <returns>True if deletion was successful</returns>
    Task<bool> DeleteAsync(DbObjectId id);
    
    /// <summary>
    /// Checks if an uptime monitor exists
    /// </summary>
    /// <param name="id">Monitor ID</param>
    /// <returns>True if exists, false otherwise</returns>
    Task<bool> ExistsAsync(DbObjectId id);

    /// <summary>
    /// Gets all uptime monitors for a specific tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="maxResults">Maximum number of results to return (user-controlled, defaults to 1000)</param>
    /// <returns>Collection of uptime monitors for the tenant</returns>
    Task<UptimeMonitorCollection> GetMonitorsForTenantAsync(ITenantContext tenantContext, int maxResults = 1000);
    
    /// <summary>
    /// Gets active uptime monitors for a specific tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="maxResults">Maximum number of results to return (user-controlled, defaults to 1000)</param>
    /// <returns>Collection of active uptime monitors for the tenant</returns>
    Task<UptimeMonitorCollection> GetActiveMonitorsAsync(ITenantContext tenantContext, int maxResults = 1000);
    
    /// <summary>
    /// Gets uptime monitors by type for a specific tenant
    /// </summary>
    /// <param name="type">Monitor type</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="maxResults">Maximum number of results to return (user-controlled, defaults to 1000)</param>
    /// <returns>Collection of uptime monitors of the specified type for the tenant</returns>
    Task<UptimeMonitorCollection> GetMonitorsByTypeAsync(MonitorType type, 
        ITenantContext tenantContext, int maxResults = 1000);
}
