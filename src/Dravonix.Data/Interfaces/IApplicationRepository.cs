using OElite;
using Dravonix.Common.Applications;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for application data access operations
/// </summary>
public interface IApplicationRepository
{
    /// <summary>
    /// Creates a new application
    /// </summary>
    /// <param name="application">Application to create</param>
    /// <returns>Created application with assigned ID</returns>
    Task<DravonixApplication> AddAsync(DravonixApplication application);
    
    /// <summary>
    /// Gets an application by its database ID
    /// </summary>
    /// <param name="id">Application database ID</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <returns>Application or null if not found</returns>
    Task<DravonixApplication?> GetByIdAsync(DbObjectId id, ITenantContext tenantContext);
    
    /// <summary>
    /// Gets an application by its application ID
    /// </summary>
    /// <param name="applicationId">Application identifier</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <returns>Application or null if not found</returns>
    Task<DravonixApplication?> GetByApplicationIdAsync(string applicationId, ITenantContext tenantContext);
    
    /// <summary>
    /// Gets all applications for a tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context</param>
    /// <returns>Collection of applications</returns>
    Task<DravonixApplicationCollection> GetByTenantAsync(ITenantContext tenantContext);
    
    /// <summary>
    /// Updates an existing application
    /// </summary>
    /// <param name="application">Application to update</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <returns>Updated application or null if not found</returns>
    Task<DravonixApplication?> UpdateAsync(DravonixApplication application, ITenantContext tenantContext);
    
    /// <summary>
    /// Deletes an application
    /// </summary>
    /// <param name="id">Application database ID</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <returns>True if deleted</returns>
    Task<bool> DeleteAsync(DbObjectId id, ITenantContext tenantContext);
    
    /// <summary>
    /// Checks if an application ID already exists
    /// </summary>
    /// <param name="applicationId">Application identifier to check</param>
    /// <param name="tenantContext">Tenant context</param>
    /// <returns>True if exists</returns>
    Task<bool> ApplicationIdExistsAsync(string applicationId, ITenantContext tenantContext);
}
