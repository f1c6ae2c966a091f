/*
 * Stores and queries notification log records in a MongoDB collection reached through the DbCentre
 * supplied by the base repository. Single-record operations match on Id. The listing methods
 * filter by subscription, trigger, status or a SentAt range and return the newest first. The paged
 * query counts matching records before fetching one page, so the total and the page come from two
 * separate database calls.
 */
using Dravonix.Common;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using OElite;
using OElite.Restme.MongoDb;

namespace Dravonix.Data.Monitoring;

/// <summary>
/// Every method reads or writes through DbCentre.NotificationLogs, and the class holds no state of
/// its own.
/// </summary>
public class NotificationLogRepository : DravonixDbRepository, INotificationLogRepository
{
    public NotificationLogRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
        : base(dbCentre, appConfig) { }

    public async Task<NotificationLog?> GetByIdAsync(DbObjectId id)
    {
        return await DbCentre.NotificationLogs
            .Where(l => l.Id == id)
            .FetchAsync();
    }

    public async Task<NotificationLog> AddAsync(NotificationLog entity)
    {
        // An entity without an id gets a fresh one before the write, so the stored record and the
        // returned entity carry the same id.
        if (entity.Id.IsNullOrEmpty())
            entity.Id = DbObjectId.NewId();
        await DbCentre.NotificationLogs.ReplaceAsync(entity);
        return entity;
    }

    public async Task<NotificationLog> UpdateAsync(NotificationLog entity)
    {
        // With upsert set to false, an entity whose Id matches no stored record is not inserted,
        // yet the entity is still returned as passed.
        await DbCentre.NotificationLogs.ReplaceAsync(entity, upsert: false);
        return entity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.NotificationLogs
            .Where(l => l.Id == id)
            .DeleteAsync();
        // True only when a record with this id existed and was removed.
        return result.DeletedCount > 0;
    }

    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        var count = await DbCentre.NotificationLogs
            .Where(l => l.Id == id)
            .CountAsync();
        return count > 0;
    }

    public async Task<(List<NotificationLog> items, long totalCount)> GetPagedAsync(
        System.Linq.Expressions.Expression<Func<NotificationLog, bool>>? filter = null,
        Func<IQueryable<NotificationLog>, IOrderedQueryable<NotificationLog>>? orderBy = null,
        int pageNumber = 1, int pageSize = 50)
    {
        IMongoQuery<NotificationLog> query = DbCentre.NotificationLogs;
        if (filter != null)
            query = query.Where(filter);

        // Counts every record matching the filter, ignoring paging, so callers can work out how
        // many pages there are.
        var totalCount = await query.CountAsync();
        // Without a custom ordering the newest SentAt comes first. Page numbers start at 1: page 3
        // with a page size of 50 skips 100 records and takes the next 50.
        var items = await (orderBy != null ? query.OrderBy(orderBy) : query.OrderByDescending(l => l.SentAt))
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<NotificationLog, NotificationLogCollection>();

        return (items, totalCount);
    }

    public async Task<NotificationLogCollection> GetBySubscriptionIdAsync(DbObjectId subscriptionId)
    {
        return await DbCentre.NotificationLogs
            .Where(l => l.SubscriptionId == subscriptionId)
            .OrderByDescending(l => l.SentAt)
            .FetchAsync<NotificationLog, NotificationLogCollection>();
    }

    public async Task<NotificationLogCollection> GetByTriggerAsync(NotificationTrigger trigger)
    {
        return await DbCentre.NotificationLogs
            .Where(l => l.Trigger == trigger)
            .OrderByDescending(l => l.SentAt)
            .FetchAsync<NotificationLog, NotificationLogCollection>();
    }

    public async Task<NotificationLogCollection> GetByStatusAsync(NotificationStatus status)
    {
        return await DbCentre.NotificationLogs
            .Where(l => l.Status == status)
            .OrderByDescending(l => l.SentAt)
            .FetchAsync<NotificationLog, NotificationLogCollection>();
    }

    public async Task<NotificationLogCollection> GetRecentAsync(DateTime fromDate, DateTime toDate)
    {
        // Both ends of the range are inclusive, so a log sent exactly at toDate is included.
        return await DbCentre.NotificationLogs
            .Where(l => l.SentAt >= fromDate && l.SentAt <= toDate)
            .OrderByDescending(l => l.SentAt)
            .FetchAsync<NotificationLog, NotificationLogCollection>();
    }
}
