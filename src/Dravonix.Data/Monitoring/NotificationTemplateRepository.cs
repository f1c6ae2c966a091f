/*
 * Stores notification templates in the collection reached through DbCentre.NotificationTemplates
 * and offers create, update, delete, paging and tenant-scoped lookups. AddAsync upserts and
 * UpdateAsync replaces without upsert, and both stamp UTC timestamps on the entity first. Each
 * method taking a tenant context throws InvalidOperationException when no tenant is set, and
 * filters on the tenant's OwnerTenantId. The list methods also cap maxResults at
 * QueryLimits.AbsoluteMaxLimit and return newest-created first. The channel-and-trigger lookup
 * falls back from the tenant's own active template to an active system template, and
 * IncrementUsageCountAsync maintains the LastUsedUtc that this lookup sorts on.
 */
using MongoDB.Driver;
using OElite.Data;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// Repository implementation for NotificationTemplate entities using MongoDB.
/// </summary>
public class NotificationTemplateRepository : DravonixDbRepository, INotificationTemplateRepository
{
    public NotificationTemplateRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
        : base(dbCentre, appConfig)
    {
    }

    #region Basic CRUD Operations

    /// <summary>
    /// Gets a notification template by ID.
    /// </summary>
    public async Task<NotificationTemplate> GetByIdAsync(OElite.DbObjectId id)
    {
        // Callers in this class treat a missing id as a null result, as DeleteAsync and
        // IncrementUsageCountAsync do.
        return await DbCentre.NotificationTemplates
            .Where(t => t.Id == id)
            .FetchAsync();
    }

    /// <summary>
    /// Adds a new notification template.
    /// </summary>
    public async Task<NotificationTemplate> AddAsync(NotificationTemplate entity)
    {
        // A caller-supplied id is kept, and only an unset or empty one gets a fresh id. If the
        // supplied id already exists, the upsert below overwrites that document.
        if (entity.Id.IsNullOrEmpty())
        {
            entity.Id = OElite.DbObjectId.NewId();
        }

        // Any incoming timestamps are overwritten. The two separate UtcNow reads can differ
        // slightly.
        entity.CreatedOnUtc = DateTime.UtcNow;
        entity.UpdatedOnUtc = DateTime.UtcNow;

        // The upsert inserts when no document has this id and otherwise replaces the whole stored
        // document with the entity.
        await DbCentre.NotificationTemplates.ReplaceAsync(entity, upsert: true);
        return entity;
    }

    /// <summary>
    /// Updates an existing notification template.
    /// </summary>
    public async Task<NotificationTemplate> UpdateAsync(NotificationTemplate entity)
    {
        // Only UpdatedOnUtc is refreshed. The full replace writes back whatever CreatedOnUtc the
        // entity carries, so the entity must still hold the stored value.
        entity.UpdatedOnUtc = DateTime.UtcNow;
        // Without upsert, an id with no stored document writes nothing, yet the entity is still
        // returned. The return value therefore does not confirm a write.
        await DbCentre.NotificationTemplates.ReplaceAsync(entity, upsert: false);
        return entity;
    }

    /// <summary>
    /// Deletes a notification template by ID.
    /// </summary>
    public async Task<bool> DeleteAsync(OElite.DbObjectId id)
    {
        // The system flag is checked before deleting. A missing template gives null, passes this
        // check, and then the delete removes nothing and the method returns false.
        var template = await GetByIdAsync(id);
        if (template?.IsSystem == true)
        {
            return false; // Cannot delete system templates
        }

        var result = await DbCentre.NotificationTemplates
            .Where(t => t.Id == id)
            .DeleteAsync();

        // Returns true only when a document was actually removed.
        return result.DeletedCount > 0;
    }

    /// <summary>
    /// Checks if a notification template exists.
    /// </summary>
    public async Task<bool> ExistsAsync(OElite.DbObjectId id)
    {
        var count = await DbCentre.NotificationTemplates
            .Where(t => t.Id == id)
            .CountAsync();

        return count > 0;
    }

    /// <summary>
    /// Gets the total count of notification templates.
    /// </summary>
    public async Task<long> CountAsync()
    {
        // Counts every template in the collection across all tenants, with no filter.
        return await DbCentre.NotificationTemplates.CountAsync();
    }

    #endregion

    #region Query Operations

    /// <summary>
    /// Gets notification templates with pagination and optional filtering.
    /// </summary>
    public async Task<(NotificationTemplateCollection Templates, long TotalCount)> GetPagedAsync(
        System.Linq.Expressions.Expression<Func<NotificationTemplate, bool>>? filter = null,
        Func<IQueryable<NotificationTemplate>, IOrderedQueryable<NotificationTemplate>>? orderBy = null,
        int pageNumber = 1,
        int pageSize = 50)
    {
        // The query starts as the whole collection and is narrowed only when a filter is given.
        var query = DbCentre.NotificationTemplates;

        if (filter != null)
        {
            query = query.Where(filter);
        }

        // The total is taken after filtering but before paging, so it counts all matches. For
        // example, 120 matches with pageSize 50 means three pages.
        var totalCount = await query.CountAsync();

        // Without orderBy, results come newest CreatedOnUtc first. pageNumber is 1-based, so page
        // 3 with size 50 skips 100 and returns items 101 to 150.
        var templates = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(t => t.CreatedOnUtc))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<NotificationTemplateCollection>();

        return (templates, totalCount);
    }

    /// <summary>
    /// Gets all notification templates for a tenant.
    /// </summary>
    public async Task<NotificationTemplateCollection> GetTemplatesForTenantAsync(
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        // Throws when no tenant is set. The filter below reads CurrentTenantId.Value again.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // Larger requests are lowered to AbsoluteMaxLimit, and smaller values pass through
        // unchanged.
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;

        // Only templates owned by this tenant are returned, so system templates appear only if the
        // tenant owns them.
        return await DbCentre.NotificationTemplates
            .Where(t => t.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<NotificationTemplateCollection>();
    }

    /// <summary>
    /// Gets notification templates by channel type.
    /// </summary>
    public async Task<NotificationTemplateCollection> GetByChannelTypeAsync(
        NotificationChannelType channelType,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;

        // Both the channel and the tenant owner must match.
        return await DbCentre.NotificationTemplates
            .Where(t => t.ChannelType == channelType &&
                       t.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<NotificationTemplateCollection>();
    }

    /// <summary>
    /// Gets notification templates by trigger.
    /// </summary>
    public async Task<NotificationTemplateCollection> GetByTriggerAsync(
        NotificationTrigger trigger,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;

        // Both the trigger and the tenant owner must match.
        return await DbCentre.NotificationTemplates
            .Where(t => t.Trigger == trigger &&
                       t.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<NotificationTemplateCollection>();
    }

    /// <summary>
    /// Gets the most suitable template for a specific channel and trigger combination.
    /// </summary>
    public async Task<NotificationTemplate?> GetTemplateForChannelAndTriggerAsync(
        NotificationChannelType channelType,
        NotificationTrigger trigger,
        ITenantContext tenantContext)
    {
        // Throws when no tenant is set. The tenant query below sorts by LastUsedUtc descending, so
        // among several matches the most recently used active one is returned.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // First try to find a specific active tenant template
        var template = await DbCentre.NotificationTemplates
            .Where(t => t.ChannelType == channelType &&
                       t.Trigger == trigger &&
                       t.IsActive &&
                       t.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .OrderByDescending(t => t.LastUsedUtc)
            .FetchAsync();

        // If no tenant-specific template found, look for system template
        if (template == null)
        {
            // The fallback ignores ownership and accepts any active system template for the pair.
            // It sets no order, so this code does not decide which one wins when several match.
            template = await DbCentre.NotificationTemplates
                .Where(t => t.ChannelType == channelType &&
                           t.Trigger == trigger &&
                           t.IsActive &&
                           t.IsSystem)
                .FetchAsync();
        }

        // Null when neither the tenant nor the system has an active match.
        return template;
    }

    /// <summary>
    /// Gets all active notification templates for a tenant.
    /// </summary>
    public async Task<NotificationTemplateCollection> GetActiveTemplatesAsync(
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        // Same tenant check as above, here limited to active templates.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;

        return await DbCentre.NotificationTemplates
            .Where(t => t.IsActive && t.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .FetchAsync<NotificationTemplateCollection>();
    }

    /// <summary>
    /// Searches templates by name or description.
    /// </summary>
    public async Task<NotificationTemplateCollection> SearchTemplatesAsync(
        string searchTerm,
        ITenantContext tenantContext,
        int maxResults = 1000)
    {
        // Throws when no tenant is set. A null searchTerm makes the string Contains calls below
        // throw. An empty term matches every template that has at least one non-null searched
        // field or any tag.
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");

        // This cap limits only the filtered output. The fetch below always pulls up to
        // AbsoluteMaxLimit tenant templates unsorted, and matches beyond that fetched set are
        // never seen.
        if (maxResults > QueryLimits.AbsoluteMaxLimit) maxResults = QueryLimits.AbsoluteMaxLimit;

        // First get templates for the tenant
        var templates = await DbCentre.NotificationTemplates
            .Where(t => t.OwnerTenantId == tenantContext.CurrentTenantId.Value)
            .Take(QueryLimits.AbsoluteMaxLimit)
            .FetchAsync<NotificationTemplateCollection>();

        // Then filter in memory
        var filtered = templates.Where(t =>
                (t.Name != null && t.Name.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) ||
                (t.Description != null && t.Description.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) ||
                (t.Subject != null && t.Subject.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) ||
                (t.Body != null && t.Body.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)) ||
                (t.Tags != null && t.Tags.Any(tag => tag.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))))
            .OrderByDescending(t => t.CreatedOnUtc)
            .Take(maxResults)
            .ToList();

        // The in-memory filter yields a List, so its items are copied into the collection type the
        // method returns.
        var result = new NotificationTemplateCollection();
        result.AddRange(filtered);
        return result;
    }

    /// <summary>
    /// Increments the usage count for a template.
    /// </summary>
    public async Task<bool> IncrementUsageCountAsync(OElite.DbObjectId templateId)
    {
        // The read lets a missing id return false without issuing an update.
        var template = await GetByIdAsync(templateId);
        if (template == null) return false;

        // The update increments UsageCount by one and sets LastUsedUtc and UpdatedOnUtc without
        // replacing the document. LastUsedUtc is the field the channel-and-trigger lookup sorts
        // on.
        await DbCentre.NotificationTemplates.Where(t => t.Id == templateId)
            .UpdateAsync(u => u.Inc(t => t.UsageCount, 1).Set(t => t.LastUsedUtc, DateTime.UtcNow).Set(t => t.UpdatedOnUtc, DateTime.UtcNow));
        // Returns true once the update has been issued. The result of the update itself is not
        // checked.
        return true;
    }

    #endregion
}
