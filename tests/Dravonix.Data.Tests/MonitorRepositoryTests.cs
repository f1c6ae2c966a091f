/*
 * Exercises the monitor repository against a test database: add, update, fetch, existence checks,
 * paging and delete, plus queries scoped to one tenant. Each test builds its own repository, and a
 * monitor owned by a random tenant is mixed in so that tenant filters are seen to exclude it. The
 * second test expects every tenant-scoped query to throw InvalidOperationException when the
 * context carries no tenant id.
 */
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Monitoring;
using OElite;

namespace Dravonix.Data.Tests;

public class MonitorRepositoryTests
{
    private readonly MonitorRepository _monitors;

    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own repository from
    /// TestDb.NewCentre and its config.
    /// </summary>
    public MonitorRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _monitors = new MonitorRepository(centre, config);
    }

    [Fact]
    public async Task Monitor_records_and_tenant_queries()
    {
        var tenant = TestContext.NewTenant();
        var owner = tenant.CurrentTenantId!.Value;
        // The base time lies in the past, and the ping monitor is created one minute after the
        // http one, so creation order is known.
        var t0 = DateTime.UtcNow.AddMinutes(-10);
        var http = await _monitors.AddAsync(new UptimeMonitor { OwnerTenantId = owner, IsEnabled = true, CreatedOnUtc = t0 });
        var ping = await _monitors.AddAsync(new UptimeMonitor
        {
            OwnerTenantId = owner, MonitorType = MonitorType.Ping, IsEnabled = true, CreatedOnUtc = t0.AddMinutes(1)
        });
        // This monitor belongs to another tenant and must never show up in the owner-filtered
        // results below.
        await _monitors.AddAsync(new UptimeMonitor { OwnerTenantId = DbObjectId.NewId(), IsEnabled = true });

        ping.IsEnabled = false;
        await _monitors.UpdateAsync(ping);
        Assert.False((await _monitors.GetByIdAsync(ping.Id))!.IsEnabled);
        Assert.True(await _monitors.ExistsAsync(ping.Id));

        // With no explicit order, the newest comes first: [ping, http], so page 2 of size 1 is
        // http; the total of 2 leaves out the other tenant's monitor.
        var (page, total) = await _monitors.GetPagedAsync(m => m.OwnerTenantId == owner, pageNumber: 2, pageSize: 1);
        Assert.Equal(2, total);
        Assert.Equal(http.Id, Assert.Single(page).Id);
        (page, _) = await _monitors.GetPagedAsync(m => m.OwnerTenantId == owner, q => q.OrderBy(m => m.CreatedOnUtc), 2, 1);
        Assert.Equal(ping.Id, Assert.Single(page).Id);

        Assert.Equal(2, (await _monitors.GetMonitorsForTenantAsync(tenant)).Count);
        // Ping was disabled above, so only http is active; http sets no MonitorType, yet the test
        // expects it under Http.
        Assert.Equal(http.Id, Assert.Single(await _monitors.GetActiveMonitorsAsync(tenant)).Id);
        Assert.Equal(http.Id, Assert.Single(await _monitors.GetMonitorsByTypeAsync(MonitorType.Http, tenant)).Id);

        Assert.True(await _monitors.DeleteAsync(ping.Id));
        Assert.False(await _monitors.ExistsAsync(ping.Id));
        Assert.Null(await _monitors.GetByIdAsync(ping.Id));
        // A second delete of the same id reports false rather than throwing.
        Assert.False(await _monitors.DeleteAsync(ping.Id));
    }

    [Fact]
    public async Task Tenant_queries_need_a_tenant()
    {
        var none = new TestContext(null);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _monitors.GetMonitorsForTenantAsync(none));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _monitors.GetActiveMonitorsAsync(none));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _monitors.GetMonitorsByTypeAsync(MonitorType.Http, none));
    }
}
