/*
 * Exercises the notification log repository with four logs at fixed one-minute steps over two
 * subscriptions. It checks that paging with no explicit order, and each filtered query, return
 * logs newest SentAt first. It also checks that the time-window query includes both of its bounds.
 */
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Monitoring;
using OElite;

namespace Dravonix.Data.Tests;

public class NotificationLogRepositoryTests
{
    private readonly NotificationLogRepository _logs;

    public NotificationLogRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _logs = new NotificationLogRepository(centre, config);
    }

    [Fact]
    public async Task Logs_add_update_query_newest_first_and_delete()
    {
        // A fixed UTC time gives exact minute steps, so the window bounds below hit SentAt values
        // exactly.
        var t0 = new DateTime(2025, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        var sub = DbObjectId.NewId();
        var other = DbObjectId.NewId();
        var a = await Add(sub, NotificationTrigger.IncidentCreated, NotificationStatus.Sent, t0);
        var b = await Add(sub, NotificationTrigger.IncidentResolved, NotificationStatus.Sent, t0.AddMinutes(1));
        var c = await Add(other, NotificationTrigger.IncidentCreated, NotificationStatus.Sent, t0.AddMinutes(2));
        var d = await Add(other, NotificationTrigger.IncidentResolved, NotificationStatus.Failed, t0.AddMinutes(3));

        b.Status = NotificationStatus.Failed;
        await _logs.UpdateAsync(b);
        Assert.Equal(NotificationStatus.Failed, (await _logs.GetByIdAsync(b.Id))!.Status);

        // Newest first, the list is [d, c, b, a]; page 2 of size 3 holds only a, and the total is
        // 4.
        var (page, total) = await _logs.GetPagedAsync(pageNumber: 2, pageSize: 3);
        Assert.Equal([a.Id], page.Select(l => l.Id));
        // Ascending by SentAt, the list is [a, b, c, d], so page 2 of size 3 holds only d.
        Assert.Equal([d.Id], (await _logs.GetPagedAsync(orderBy: q => q.OrderBy(l => l.SentAt), pageNumber: 2, pageSize: 3)).Item1.Select(l => l.Id));
        Assert.Equal(4, total);
        Assert.Equal([b.Id, a.Id], (await _logs.GetBySubscriptionIdAsync(sub)).Select(l => l.Id));
        Assert.Equal([c.Id, a.Id], (await _logs.GetByTriggerAsync(NotificationTrigger.IncidentCreated)).Select(l => l.Id));
        // b was switched to Failed by the update above, so it joins d, newest first.
        Assert.Equal([d.Id, b.Id], (await _logs.GetByStatusAsync(NotificationStatus.Failed)).Select(l => l.Id));
        // The window t0+1 to t0+2 keeps b and c but drops a (t0) and d (t0+3), so both ends are
        // inclusive.
        Assert.Equal([c.Id, b.Id], (await _logs.GetRecentAsync(t0.AddMinutes(1), t0.AddMinutes(2))).Select(l => l.Id));

        Assert.True(await _logs.DeleteAsync(a.Id));
        Assert.False(await _logs.ExistsAsync(a.Id));
        Assert.False(await _logs.DeleteAsync(a.Id));
    }

    private Task<NotificationLog> Add(DbObjectId sub, NotificationTrigger trigger, NotificationStatus status, DateTime sentAt) =>
        _logs.AddAsync(new NotificationLog { SubscriptionId = sub, Trigger = trigger, Status = status, SentAt = sentAt });
}
