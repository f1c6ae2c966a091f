/*
 * Declares status page storage: typed CRUD by DbObjectId, tenant-scoped listings and search, and
 * lookups by slug or domain that take no tenant context.
 */
using OElite;
using Dravonix.Common.Monitoring;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for status page data operations using OElite Framework.
/// </summary>
public interface IStatusPageRepository : IDataRepository<DravonixDbCentre>
{
    Task<StatusPage?> GetByIdAsync(DbObjectId id);
    new Task<StatusPage> AddAsync(StatusPage entity);
    new Task<StatusPage> UpdateAsync(StatusPage entity);
    Task<bool> DeleteAsync(DbObjectId id);
    Task<bool> ExistsAsync(DbObjectId id);

    /// <summary>
    /// Defaults to 100 results, while the published-page listing and search default to 1000.
    /// </summary>
    Task<StatusPageCollection> GetStatusPagesForTenantAsync(
        ITenantContext tenantContext, int maxResults = 100);
    /// <summary>
    /// Returns a single nullable page, keyed by the slug string alone.
    /// </summary>
    Task<StatusPage?> GetBySlugAsync(string slug);
    Task<StatusPageCollection> GetPublishedPagesAsync(
        ITenantContext tenantContext, int maxResults = 1000);

    // Search and filtering
    Task<StatusPageCollection> SearchPagesAsync(string searchTerm,
        ITenantContext tenantContext, int maxResults = 1000);

    // Domain-based operations
    Task<StatusPage?> GetByDomainAsync(string domain);

    // Activity tracking
    Task<bool> UpdateLastUpdatedAsync(DbObjectId statusPageId, DateTime lastUpdated);
}
