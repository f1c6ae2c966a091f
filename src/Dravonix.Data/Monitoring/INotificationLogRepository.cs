using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using OElite.Data;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// Repository interface for notification log data access operations.
/// </summary>
public interface INotificationLogRepository : IDataRepository<DravonixDbCentre>
{
	/// <summary>
	/// Gets notification logs for a subscription.
	/// </summary>
	/// <param name="subscriptionId">The subscription ID.</param>
	/// <returns>List of notification logs for the subscription.</returns>
	Task<NotificationLogCollection> GetBySubscriptionIdAsync(OElite.DbObjectId subscriptionId);

	/// <summary>
	/// Gets notification logs by trigger.
	/// </summary>
	/// <param name="trigger">The notification trigger.</param>
	/// <returns>List of notification logs with the specified trigger.</returns>
	Task<NotificationLogCollection> GetByTriggerAsync(NotificationTrigger trigger);

	/// <summary>
	/// Gets notification logs by status.
	/// </summary>
	/// <param name="status">The notification status.</param>
	/// <returns>List of notification logs with the specified status.</returns>
	Task<NotificationLogCollection> GetByStatusAsync(NotificationStatus status);

	/// <summary>
	/// Gets recent notification logs.
	/// </summary>
	/// <param name="fromDate">From date.</param>
	/// <param name="toDate">To date.</param>
	/// <returns>List of notification logs within the date range.</returns>
	Task<NotificationLogCollection> GetRecentAsync(DateTime fromDate, DateTime toDate);
}
