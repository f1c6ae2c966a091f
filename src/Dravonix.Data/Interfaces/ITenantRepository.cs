using OElite;
using Dravonix.Common.Tenants;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for tenant data operations using OElite Framework.
/// Provides comprehensive tenant management with hierarchical data access patterns.
/// </summary>
public interface ITenantRepository : IDataRepository<DravonixDbCentre>
{
    // =============================
    // TENANT CRUD OPERATIONS
    // =============================

    /// <summary>
    /// Creates a new tenant
    /// </summary>
    /// <param name="tenant">Tenant to create</param>
    /// <returns>Created tenant with generated ID</returns>
    Task<DravonixTenant> CreateTenantAsync(DravonixTenant tenant);

    /// <summary>
    /// Updates an existing tenant
    /// </summary>
    /// <param name="tenant">Tenant with updates</param>
    /// <returns>Updated tenant</returns>
    Task<DravonixTenant> UpdateTenantAsync(DravonixTenant tenant);

    /// <summary>
    /// Updates an existing tenant
    /// </summary>
    /// <param name="tenant">Tenant with updates</param>
    /// <returns>Updated tenant</returns>
    Task<DravonixTenant> UpdateAsync(DravonixTenant tenant);

    /// <summary>
    /// Deletes a tenant by MongoDB ID
    /// </summary>
    /// <param name="id">Tenant MongoDB ID</param>
    /// <returns>True if deleted, false otherwise</returns>
    Task<bool> DeleteTenantAsync(DbObjectId id);

    // =============================
    // TENANT QUERY OPERATIONS  
    // =============================

    /// <summary>
    /// Gets tenant by business tenant ID
    /// </summary>
    /// <param name="tenantId">Business tenant identifier</param>
    /// <returns>Tenant or null if not found</returns>
    Task<DravonixTenant?> GetByTenantIdAsync(string tenantId);

    /// <summary>
    /// Gets tenant by contact email
    /// </summary>
    /// <param name="contactEmail">Contact email address</param>
    /// <returns>Tenant or null if not found</returns>
    Task<DravonixTenant?> GetByContactEmailAsync(string contactEmail);

    /// <summary>
    /// Gets active tenants
    /// </summary>
    /// <param name="maxResults">Maximum results to return</param>
    /// <returns>Collection of active tenants</returns>
    Task<DravonixTenantCollection> GetActiveTenantsAsync(int maxResults = 1000);

    /// <summary>
    /// Gets tenants by subscription plan
    /// </summary>
    /// <param name="subscriptionPlan">Subscription plan name</param>
    /// <param name="maxResults">Maximum results to return</param>
    /// <returns>Collection of tenants with specified subscription plan</returns>
    Task<DravonixTenantCollection> GetBySubscriptionPlanAsync(string subscriptionPlan, int maxResults = 1000);

    /// <summary>
    /// Gets tenants created within date range
    /// </summary>
    /// <param name="startDateUtc">Start date (inclusive)</param>
    /// <param name="endDateUtc">End date (inclusive)</param>
    /// <param name="maxResults">Maximum results to return</param>
    /// <returns>Collection of tenants created within the specified period</returns>
    Task<DravonixTenantCollection> GetCreatedWithinRangeAsync(DateTime startDateUtc, DateTime endDateUtc, int maxResults = 1000);

    // =============================
    // TENANT UPDATE OPERATIONS  
    // =============================

    /// <summary>
    /// Updates tenant active status
    /// </summary>
    /// <param name="tenantId">Tenant ID</param>
    /// <param name="isActive">New active status</param>
    /// <returns>True if successful, false otherwise</returns>
    Task<bool> UpdateStatusAsync(DbObjectId tenantId, bool isActive);

    /// <summary>
    /// Updates tenant subscription plan
    /// </summary>
    /// <param name="tenantId">Tenant ID</param>
    /// <param name="subscriptionPlan">New subscription plan</param>
    /// <returns>True if successful, false otherwise</returns>
    Task<bool> UpdateSubscriptionPlanAsync(DbObjectId tenantId, string subscriptionPlan);

    /// <summary>
    /// Updates tenant configuration
    /// </summary>
    /// <param name="tenantId">Tenant ID</param>
    /// <param name="configuration">Configuration to update</param>
    /// <returns>True if successful, false otherwise</returns>
    Task<bool> UpdateConfigurationAsync(DbObjectId tenantId, Dictionary<string, object> configuration);

    // =============================
    // TENANT ANALYTICS OPERATIONS
    // =============================

    /// <summary>
    /// Gets tenant count statistics by status
    /// </summary>
    /// <returns>Dictionary with status counts</returns>
    Task<Dictionary<string, long>> GetTenantStatisticsAsync();

    /// <summary>
    /// Searches tenants by name or contact email
    /// </summary>
    /// <param name="searchTerm">Search term to match</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Number of items per page</param>
    /// <returns>Tuple with paginated tenant collection and total count</returns>
    Task<(DravonixTenantCollection Tenants, long TotalCount)> SearchTenantsAsync(string searchTerm, int pageNumber = 1, int pageSize = 50);

    // =============================
    // TENANT BULK OPERATIONS
    // =============================

    /// <summary>
    /// Bulk updates tenant status for multiple tenants
    /// </summary>
    /// <param name="tenantIds">List of tenant IDs to update</param>
    /// <param name="isActive">New active status</param>
    /// <returns>Number of tenants updated</returns>
    Task<long> BulkUpdateStatusAsync(List<DbObjectId> tenantIds, bool isActive);

    // =============================
    // TENANT EXPIRATION OPERATIONS
    // =============================

    /// <summary>
    /// Gets tenants with expired subscriptions
    /// </summary>
    /// <param name="asOfUtc">Check date</param>
    /// <param name="maxResults">Maximum results to return</param>
    /// <returns>Collection of tenants with expired subscriptions</returns>
    Task<DravonixTenantCollection> GetExpiredSubscriptionsAsync(DateTime asOfUtc, int maxResults = 1000);

    // =============================
    // PAGINATION-ENHANCED METHODS
    // =============================

    /// <summary>
    /// Gets paginated active tenants
    /// </summary>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Number of items per page</param>
    /// <returns>Tuple with paginated tenant collection and total count</returns>
    Task<(DravonixTenantCollection Tenants, long TotalCount)> GetActiveTenantsPagedAsync(int pageNumber = 1, int pageSize = 50);

    /// <summary>
    /// Gets paginated tenants by subscription plan
    /// </summary>
    /// <param name="subscriptionPlan">Subscription plan name</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Number of items per page</param>
    /// <returns>Tuple with paginated tenant collection and total count</returns>
    Task<(DravonixTenantCollection Tenants, long TotalCount)> GetBySubscriptionPlanPagedAsync(
        string subscriptionPlan, int pageNumber = 1, int pageSize = 50);

    /// <summary>
    /// Gets paginated tenants created within date range
    /// </summary>
    /// <param name="startDateUtc">Start date (inclusive)</param>
    /// <param name="endDateUtc">End date (inclusive)</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Number of items per page</param>
    /// <returns>Tuple with paginated tenant collection and total count</returns>
    Task<(DravonixTenantCollection Tenants, long TotalCount)> GetCreatedWithinRangePagedAsync(
        DateTime startDateUtc, DateTime endDateUtc, int pageNumber = 1, int pageSize = 50);

    /// <summary>
    /// Gets paginated tenants with expired subscriptions
    /// </summary>
    /// <param name="asOfUtc">Check date</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Number of items per page</param>
    /// <returns>Tuple with paginated tenant collection and total count</returns>
    Task<(DravonixTenantCollection Tenants, long TotalCount)> GetExpiredSubscriptionsPagedAsync(
        DateTime asOfUtc, int pageNumber = 1, int pageSize = 50);

    // =============================
    // QUERY-BASED METHODS
    // =============================
    
    /// <summary>
    /// Queries tenants with pagination support
    /// </summary>
    /// <param name="query">Query parameters</param>
    /// <returns>Paginated tenants matching the query</returns>
    Task<(DravonixTenantCollection Tenants, long TotalCount)> QueryTenantsAsync(TenantQuery query);

    /// <summary>
    /// The new modifier hides the inherited AddAsync, so callers typed as IDataRepository reach the
    /// base member; CreateTenantAsync is a separate method.
    /// </summary>
    new Task<DravonixTenant> AddAsync(DravonixTenant entity);
}
