using OElite;
using Dravonix.Common.ApiClients;
using Dravonix.Common.ApiClients.Requests;
using Dravonix.Common.Interfaces;
using System.Text.Json;
using OElite.Data;
using OElite.Data.Entities;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for API client data operations using OElite Framework.
/// Provides tenant-isolated data access for API client management using MongoDB C# driver directly.
/// </summary>
public interface IApiClientRepository : IDataRepository<DravonixDbCentre>
{
    // ========== Advanced Query-Based Methods ==========
    
    /// <summary>
    /// Gets a single API client by query parameters. Throws exception if multiple matches found.
    /// </summary>
    /// <param name="query">The query parameters</param>
    /// <returns>API client or null if not found</returns>
    /// <exception cref="InvalidOperationException">Multiple API clients matched the query criteria</exception>
    Task<DravonixApiClient?> GetApiClientAsync(ApiClientQuery query);
    
    /// <summary>
    /// Gets multiple API clients by query parameters with automatic tenant filtering.
    /// </summary>
    /// <param name="query">The query parameters</param>
    /// <returns>Collection of API clients matching the query</returns>
    Task<DravonixApiClientCollection> GetApiClientsAsync(ApiClientQuery query);
    
    /// <summary>
    /// Updates an API client using the provided instance.
    /// </summary>
    /// <param name="apiClient">The API client instance with updates</param>
    /// <returns>Updated API client</returns>
    Task<DravonixApiClient> UpdateApiClientAsync(DravonixApiClient apiClient);
    
    /// <summary>
    /// Deletes API clients matching the query parameters.
    /// </summary>
    /// <param name="query">The query parameters</param>
    /// <returns>True if API clients were deleted</returns>
    Task<bool> DeleteApiClientAsync(ApiClientQuery query);
    
    // ========== Convenience Methods ==========
    
    /// <summary>
    /// Gets an API client by its unique identifier
    /// </summary>
    /// <param name="id">API client ID</param>
    /// <returns>API client if found, null otherwise</returns>
    Task<DravonixApiClient?> GetByIdAsync(DbObjectId id);
    
    /// <summary>
    /// Gets an API client by its client ID (public identifier)
    /// </summary>
    /// <param name="clientId">Client identifier</param>
    /// <returns>API client if found, null otherwise</returns>
    Task<DravonixApiClient?> GetByClientIdAsync(string clientId);
    
    /// <summary>
    /// Gets an API client by client ID and secret hash (for authentication)
    /// </summary>
    /// <param name="clientId">Client identifier</param>
    /// <param name="clientSecretHash">Hashed client secret</param>
    /// <returns>API client if credentials are valid, null otherwise</returns>
    Task<DravonixApiClient?> GetByClientIdAndSecretAsync(string clientId, string clientSecretHash);
    
    /// <summary>
    /// Creates a new API client
    /// </summary>
    /// <param name="entity">The API client entity to create</param>
    /// <returns>Created API client with generated ID</returns>
    Task<DravonixApiClient> AddAsync(DravonixApiClient entity);
    
    /// <summary>
    /// Updates an existing API client
    /// </summary>
    /// <param name="entity">The API client entity to update</param>
    /// <returns>Updated API client</returns>
    Task<DravonixApiClient> UpdateAsync(DravonixApiClient entity);
    
    /// <summary>
    /// Deletes an API client by ID
    /// </summary>
    /// <param name="id">API client ID</param>
    /// <returns>True if deletion was successful</returns>
    Task<bool> DeleteAsync(DbObjectId id);
    
    /// <summary>
    /// Checks if an API client exists
    /// </summary>
    /// <param name="id">API client ID</param>
    /// <returns>True if exists, false otherwise</returns>
    Task<bool> ExistsAsync(DbObjectId id);
    
    /// <summary>
    /// Gets tenant-scoped count of all API clients
    /// </summary>
    /// <returns>Count of API clients for the current tenant</returns>
    Task<long> CountAsync();
    
    /// <summary>
    /// Gets paginated API clients for a specific tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Number of items per page</param>
    /// <returns>Paginated tenant API client collection</returns>
    Task<DravonixApiClientCollection> GetPagedAsync(ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Gets all API clients for a specific tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="maxResults">Maximum number of results to return (user-controlled, defaults to 1000)</param>
    /// <returns>Collection of API clients for the tenant</returns>
    Task<DravonixApiClientCollection> GetForTenantAsync(ITenantContext tenantContext, int maxResults = 1000);
    
    /// <summary>
    /// Gets active API clients for a specific tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="maxResults">Maximum number of results to return (user-controlled, defaults to 1000)</param>
    /// <returns>Collection of active API clients for the tenant</returns>
    Task<DravonixApiClientCollection> GetActiveForTenantAsync(ITenantContext tenantContext, int maxResults = 1000);
    
    /// <summary>
    /// Gets API clients by scope for a specific tenant
    /// </summary>
    /// <param name="scope">API scope</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="maxResults">Maximum number of results to return (user-controlled, defaults to 1000)</param>
    /// <returns>Collection of API clients with the specified scope for the tenant</returns>
    Task<DravonixApiClientCollection> GetByScopeForTenantAsync(string scope, ITenantContext tenantContext, int maxResults = 1000);
    
    /// <summary>
    /// Gets API clients created within a date range for a specific tenant
    /// </summary>
    /// <param name="startDateUtc">Start date (UTC)</param>
    /// <param name="endDateUtc">End date (UTC)</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="maxResults">Maximum number of results to return (user-controlled, defaults to 1000)</param>
    /// <returns>Collection of API clients created within the specified date range for the tenant</returns>
    Task<DravonixApiClientCollection> GetCreatedWithinRangeForTenantAsync(DateTime startDateUtc, DateTime endDateUtc, ITenantContext tenantContext, int maxResults = 1000);
    
    /// <summary>
    /// Updates API client active status
    /// </summary>
    /// <param name="clientId">API client ID</param>
    /// <param name="isActive">New active status</param>
    /// <returns>True if update was successful</returns>
    Task<bool> UpdateStatusAsync(DbObjectId clientId, bool isActive);
    
    /// <summary>
    /// Updates API client last used timestamp
    /// </summary>
    /// <param name="clientId">API client ID</param>
    /// <param name="lastUsedUtc">Last used timestamp (UTC)</param>
    /// <returns>True if update was successful</returns>
    Task<bool> UpdateLastUsedAsync(DbObjectId clientId, DateTime lastUsedUtc);
    
    /// <summary>
    /// Updates API client scopes
    /// </summary>
    /// <param name="clientId">API client ID</param>
    /// <param name="scopes">New scopes</param>
    /// <returns>True if update was successful</returns>
    Task<bool> UpdateScopesAsync(DbObjectId clientId, List<string> scopes);
    
    /// <summary>
    /// Updates API client configuration
    /// </summary>
    /// <param name="clientId">API client ID</param>
    /// <param name="configuration">Configuration object</param>
    /// <returns>True if update was successful</returns>
    Task<bool> UpdateConfigurationAsync(DbObjectId clientId, Dictionary<string, object> configuration);
    
    /// <summary>
    /// Validates API client credentials
    /// </summary>
    /// <param name="clientId">Client ID</param>
    /// <param name="clientSecretHash">Hashed client secret</param>
    /// <returns>True if credentials are valid, false otherwise</returns>
    Task<bool> ValidateCredentialsAsync(string clientId, string clientSecretHash);
    
    /// <summary>
    /// Gets API client statistics for a specific tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <returns>API client statistics for the tenant</returns>
    Task<Dictionary<string, long>> GetClientStatisticsForTenantAsync(ITenantContext tenantContext);
    
    /// <summary>
    /// Searches API clients by various criteria for a specific tenant
    /// </summary>
    /// <param name="searchTerm">Search term to match against multiple fields</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="pageNumber">Page number</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated search results for the tenant</returns>
    Task<(DravonixApiClientCollection Clients, long TotalCount)> SearchClientsForTenantAsync(string searchTerm, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Bulk update API client status for multiple clients in a specific tenant
    /// </summary>
    /// <param name="clientIds">List of API client IDs</param>
    /// <param name="isActive">New active status</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <returns>Number of clients updated</returns>
    Task<long> BulkUpdateStatusForTenantAsync(List<DbObjectId> clientIds, bool isActive, ITenantContext tenantContext);
    
    // ========== Application-Scoped Methods ==========
    
    /// <summary>
    /// Gets API clients for a specific application within a tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="applicationContext">Application context for isolation</param>
    /// <param name="maxResults">Maximum number of results (defaults to 1000)</param>
    /// <returns>Collection of API clients for the application</returns>
    Task<DravonixApiClientCollection> GetForApplicationAsync(ITenantContext tenantContext, IApplicationContext applicationContext, int maxResults = 1000);
    
    /// <summary>
    /// Gets active API clients for a specific application within a tenant
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="applicationContext">Application context for isolation</param>
    /// <param name="maxResults">Maximum number of results (defaults to 1000)</param>
    /// <returns>Collection of active API clients for the application</returns>
    Task<DravonixApiClientCollection> GetActiveForApplicationAsync(ITenantContext tenantContext, IApplicationContext applicationContext, int maxResults = 1000);
    
    /// <summary>
    /// Gets API clients by scope for a specific application within a tenant
    /// </summary>
    /// <param name="scope">API scope</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="applicationContext">Application context for isolation</param>
    /// <param name="maxResults">Maximum number of results (defaults to 1000)</param>
    /// <returns>Collection of API clients with the specified scope for the application</returns>
    Task<DravonixApiClientCollection> GetByScopeForApplicationAsync(string scope, ITenantContext tenantContext, IApplicationContext applicationContext, int maxResults = 1000);
    
    /// <summary>
    /// Searches API clients by various criteria for a specific application within a tenant
    /// </summary>
    /// <param name="searchTerm">Search term to match against multiple fields</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="applicationContext">Application context for isolation</param>
    /// <param name="pageNumber">Page number</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated search results for the application</returns>
    Task<(DravonixApiClientCollection Clients, long TotalCount)> SearchClientsForApplicationAsync(string searchTerm, ITenantContext tenantContext, IApplicationContext applicationContext, int pageNumber = 1, int pageSize = 50);
    
    // ========== Pagination-Enhanced Methods ==========
    
    /// <summary>
    /// Gets API clients for a specific tenant with pagination support
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated API clients for the tenant</returns>
    Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetForTenantPagedAsync(
        ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Gets active API clients for a specific tenant with pagination support
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated active API clients for the tenant</returns>
    Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetActiveForTenantPagedAsync(
        ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Gets API clients by scope for a specific tenant with pagination support
    /// </summary>
    /// <param name="scope">API scope</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated API clients with the specified scope for the tenant</returns>
    Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetByScopeForTenantPagedAsync(
        string scope, ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Gets API clients created within a date range for a specific tenant with pagination support
    /// </summary>
    /// <param name="startDateUtc">Start date (UTC)</param>
    /// <param name="endDateUtc">End date (UTC)</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated API clients created within the specified date range for the tenant</returns>
    Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetCreatedWithinRangeForTenantPagedAsync(
        DateTime startDateUtc, DateTime endDateUtc, ITenantContext tenantContext,
        int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Gets API clients for a specific application with pagination support
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="applicationContext">Application context for isolation</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated API clients for the application</returns>
    Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetForApplicationPagedAsync(
        ITenantContext tenantContext, IApplicationContext applicationContext,
        int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Gets active API clients for a specific application with pagination support
    /// </summary>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="applicationContext">Application context for isolation</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated active API clients for the application</returns>
    Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetActiveForApplicationPagedAsync(
        ITenantContext tenantContext, IApplicationContext applicationContext,
        int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Gets API clients by scope for a specific application with pagination support
    /// </summary>
    /// <param name="scope">API scope</param>
    /// <param name="tenantContext">Tenant context for isolation</param>
    /// <param name="applicationContext">Application context for isolation</param>
    /// <param name="pageNumber">Page number (1-based)</param>
    /// <param name="pageSize">Page size</param>
    /// <returns>Paginated API clients with the specified scope for the application</returns>
    Task<(DravonixApiClientCollection ApiClients, long TotalCount)> GetByScopeForApplicationPagedAsync(
        string scope, ITenantContext tenantContext, IApplicationContext applicationContext,
        int pageNumber = 1, int pageSize = 50);
    
    /// <summary>
    /// Queries API clients with pagination support
    /// </summary>
    /// <param name="query">Query parameters</param>
    /// <returns>Paginated API clients matching the query</returns>
    Task<(DravonixApiClientCollection ApiClients, long TotalCount)> QueryApiClientsAsync(ApiClientQuery query);
}
