using OElite;
using Dravonix.Common.Namespaces;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for namespace data access operations
/// </summary>
public interface INamespaceRepository
{
    /// <summary>
    /// Creates a new namespace
    /// </summary>
    /// <param name="namespaceEntity">Namespace entity to create</param>
    /// <returns>Created namespace with assigned ID</returns>
    Task<DravonixNamespace> AddAsync(DravonixNamespace namespaceEntity);
    
    /// <summary>
    /// Gets a namespace by its database ID
    /// </summary>
    /// <param name="id">Namespace database ID</param>
    /// <returns>Namespace or null if not found</returns>
    Task<DravonixNamespace?> GetByIdAsync(DbObjectId id);
    
    /// <summary>
    /// Gets a namespace by its namespace ID within an application and tenant context
    /// </summary>
    /// <param name="namespaceId">Namespace identifier</param>
    /// <param name="applicationId">Application identifier</param>
    /// <param name="tenantContext">Tenant context</param>
    /// <returns>Namespace or null if not found</returns>
    Task<DravonixNamespace?> GetByNamespaceIdAsync(string namespaceId, string applicationId, ITenantContext tenantContext);
    
    /// <summary>
    /// Gets all namespaces for an application within a tenant
    /// </summary>
    /// <param name="applicationId">Application identifier</param>
    /// <param name="tenantContext">Tenant context</param>
    /// <returns>Collection of namespaces</returns>
    Task<DravonixNamespaceCollection> GetByApplicationAsync(string applicationId, ITenantContext tenantContext);
    
    /// <summary>
    /// Updates an existing namespace
    /// </summary>
    /// <param name="namespaceEntity">Namespace entity to update</param>
    /// <returns>Updated namespace or null if not found</returns>
    Task<DravonixNamespace?> UpdateAsync(DravonixNamespace namespaceEntity);
    
    /// <summary>
    /// Deletes a namespace
    /// </summary>
    /// <param name="id">Namespace database ID</param>
    /// <returns>True if deleted</returns>
    Task<bool> DeleteAsync(DbObjectId id);
    
    /// <summary>
    /// Checks if a namespace ID already exists within an application and tenant context
    /// </summary>
    /// <param name="namespaceId">Namespace identifier to check</param>
    /// <param name="applicationId">Application identifier</param>
    /// <param name="tenantContext">Tenant context</param>
    /// <returns>True if exists</returns>
    Task<bool> NamespaceIdExistsAsync(string namespaceId, string applicationId, ITenantContext tenantContext);
}
