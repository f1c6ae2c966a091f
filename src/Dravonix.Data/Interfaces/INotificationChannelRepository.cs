/*
 * Declares tenant-scoped listings of notification channels, each capped by maxResults with a
 * default of 100. It also declares a timestamp update for one channel identified by DbObjectId.
 */
using OElite;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for notification channel data operations using OElite Framework.
/// </summary>
public interface INotificationChannelRepository : IDataRepository<DravonixDbCentre>
{
    Task<NotificationChannelCollection> GetChannelsForTenantAsync(
        ITenantContext tenantContext, int maxResults = 100);
    Task<NotificationChannelCollection> GetChannelsByTypeAsync(NotificationChannelType type,
        ITenantContext tenantContext, int maxResults = 100);
    Task<NotificationChannelCollection> GetActiveChannelsAsync(
        ITenantContext tenantContext, int maxResults = 100);
    /// <summary>
    /// Reports the outcome as a bool instead of returning the updated channel.
    /// </summary>
    Task<bool> UpdateLastUsedAsync(DbObjectId channelId, DateTime lastUsed);
}
