/*
 * Declares notification template storage with typed CRUD by DbObjectId. Tenant-scoped listings can
 * filter by channel type, trigger or active state and are capped by maxResults (default 1000). It
 * also declares a lookup of one template for a channel-and-trigger pair, search, and a usage
 * counter increment.
 */
using OElite;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for notification template data operations using OElite Framework.
/// </summary>
public interface INotificationTemplateRepository : IDataRepository<DravonixDbCentre>
{
    Task<NotificationTemplate?> GetByIdAsync(DbObjectId id);
    /// <summary>
    /// The new modifier hides any same-named inherited member, so calls through this interface
    /// resolve to the template-typed signature. UpdateAsync below is declared the same way.
    /// </summary>
    new Task<NotificationTemplate> AddAsync(NotificationTemplate entity);
    new Task<NotificationTemplate> UpdateAsync(NotificationTemplate entity);
    Task<bool> DeleteAsync(DbObjectId id);
    Task<bool> ExistsAsync(DbObjectId id);

    Task<NotificationTemplateCollection> GetTemplatesForTenantAsync(
        ITenantContext tenantContext, int maxResults = 1000);
    Task<NotificationTemplateCollection> GetByChannelTypeAsync(NotificationChannelType channelType,
        ITenantContext tenantContext, int maxResults = 1000);
    Task<NotificationTemplateCollection> GetByTriggerAsync(NotificationTrigger trigger,
        ITenantContext tenantContext, int maxResults = 1000);
    /// <summary>
    /// Returns a single nullable template rather than a collection, so callers handle the no-match
    /// case as null.
    /// </summary>
    Task<NotificationTemplate?> GetTemplateForChannelAndTriggerAsync(NotificationChannelType channelType,
        NotificationTrigger trigger, ITenantContext tenantContext);
    Task<NotificationTemplateCollection> GetActiveTemplatesAsync(
        ITenantContext tenantContext, int maxResults = 1000);

    // Search and filtering
    Task<NotificationTemplateCollection> SearchTemplatesAsync(string searchTerm,
        ITenantContext tenantContext, int maxResults = 1000);

    // Usage tracking methods
    Task<bool> IncrementUsageCountAsync(DbObjectId templateId);
}
