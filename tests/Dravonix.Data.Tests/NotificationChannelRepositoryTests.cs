/*
 * Exercises the notification channel repository: add, update, fetch, paging, tenant-scoped listing
 * by type and active flag, stamping the last-used time, and delete. Two channels of one tenant are
 * compared with a third owned by a random tenant. The second test expects each tenant-scoped query
 * to throw InvalidOperationException when the context has no tenant.
 */
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Monitoring;
using OElite;

namespace Dravonix.Data.Tests;

public class NotificationChannelRepositoryTests
{
    private readonly NotificationChannelRepository _channels;

    public NotificationChannelRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _channels = new NotificationChannelRepository(centre, config);
    }

    [Fact]
    public async Task Channel_records_tenant_queries_and_last_used()
    {
        var tenant = TestContext.NewTenant();
        var owner = tenant.CurrentTenantId!.Value;
        // The webhook is created one minute after the email channel, which fixes the order that
        // the paging assertions depend on.
        var t0 = DateTime.UtcNow.AddMinutes(-10);
        var email = await _channels.AddAsync(new NotificationChannel { OwnerTenantId = owner, IsEnabled = true, CreatedOnUtc = t0 });
        var hook = await _channels.AddAsync(new NotificationChannel
        {
            OwnerTenantId = owner, Type = NotificationChannelType.Webhook, IsEnabled = true, CreatedOnUtc = t0.AddMinutes(1)
        });
        await _channels.AddAsync(new NotificationChannel { OwnerTenantId = DbObjectId.NewId(), IsEnabled = true });

        hook.IsEnabled = false;
        await _channels.UpdateAsync(hook);
        Assert.False((await _channels.GetByIdAsync(hook.Id))!.IsEnabled);

        // No page number is given, so the first page is used; the default order puts the newer
        // webhook first, and the total counts only this owner's two channels.
        var (page, total) = await _channels.GetPagedAsync(n => n.OwnerTenantId == owner, pageSize: 1);
        Assert.Equal(2, total);
        Assert.Equal(hook.Id, Assert.Single(page).Id);
        (page, _) = await _channels.GetPagedAsync(n => n.OwnerTenantId == owner, q => q.OrderBy(n => n.CreatedOnUtc), pageSize: 1);
        Assert.Equal(email.Id, Assert.Single(page).Id);

        Assert.Equal(2, (await _channels.GetChannelsForTenantAsync(tenant)).Count);
        // The email channel sets no Type, yet the test expects it under Email; the webhook was
        // disabled above, so it is also absent from the active list.
        Assert.Equal(email.Id, Assert.Single(await _channels.GetChannelsByTypeAsync(NotificationChannelType.Email, tenant)).Id);
        Assert.Equal(email.Id, Assert.Single(await _channels.GetActiveChannelsAsync(tenant)).Id);

        Assert.True(await _channels.UpdateLastUsedAsync(email.Id, t0));
        // Dividing ticks by 10,000 compares whole milliseconds, since a tick is 100 ns, so
        // precision finer than a millisecond need not survive storage.
        Assert.Equal(t0.Ticks / 10000, (await _channels.GetByIdAsync(email.Id))!.LastUsedUtc!.Value.Ticks / 10000);
        // An id that matches no channel makes the stamp report false.
        Assert.False(await _channels.UpdateLastUsedAsync(DbObjectId.NewId(), t0));

        Assert.True(await _channels.DeleteAsync(hook.Id));
        Assert.Null(await _channels.GetByIdAsync(hook.Id));
        Assert.False(await _channels.DeleteAsync(hook.Id));
    }

    [Fact]
    public async Task Tenant_queries_need_a_tenant()
    {
        var none = new TestContext(null);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _channels.GetChannelsForTenantAsync(none));
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => _channels.GetChannelsByTypeAsync(NotificationChannelType.Email, none));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _channels.GetActiveChannelsAsync(none));
    }
}
