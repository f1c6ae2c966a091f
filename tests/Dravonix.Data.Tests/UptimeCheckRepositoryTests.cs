/*
 * Checks that the uptime check repository stores results and pages them newest first by
 * CheckedAtUtc unless an order is given. It also checks that monitor queries keep to the caller's
 * tenant. Results are added out of time order, with one extra row under another monitor and one
 * under another tenant, so each assertion tests ordering and filtering together. A second test
 * expects each tenant-scoped query to throw when the context has no tenant.
 */
using Dravonix.Common.Monitoring;
using Dravonix.Data.Monitoring;
using OElite;

namespace Dravonix.Data.Tests;

public class UptimeCheckRepositoryTests
{
    private readonly UptimeCheckRepository _checks;

    public UptimeCheckRepositoryTests()
    {
        // TestDb gives each config a fresh database name, and xUnit builds a new instance for each
        // test, so no test sees another test's rows.
        var centre = TestDb.NewCentre(out var config);
        _checks = new UptimeCheckRepository(centre, config);
    }

    [Fact]
    public async Task Check_results_newest_first_latest_and_clean_up()
    {
        var tenant = TestContext.NewTenant();
        var owner = tenant.CurrentTenantId!.Value;
        var monitor = DbObjectId.NewId();
        var t0 = DateTime.UtcNow.AddMinutes(-10);
        Task<UptimeCheckResult> Add(DbObjectId tenantId, DbObjectId monitorId, int minute) => _checks.AddAsync(
            new UptimeCheckResult { OwnerTenantId = tenantId, MonitorId = monitorId, CheckedAtUtc = t0.AddMinutes(minute) });
        // The results are inserted as minutes 2, 0 and 1, so a result in time order cannot come
        // from insertion order.
        var c2 = await Add(owner, monitor, 2);
        var c0 = await Add(owner, monitor, 0);
        var c1 = await Add(owner, monitor, 1);
        await Add(owner, DbObjectId.NewId(), 3);
        await Add(DbObjectId.NewId(), monitor, 4);

        Assert.Equal(monitor, (await _checks.GetByIdAsync(c1.Id))!.MonitorId);

        var (page, total) = await _checks.GetPagedAsync(c => c.OwnerTenantId == owner && c.MonitorId == monitor, pageSize: 2);
        Assert.Equal(3, total);
        Assert.Equal([c2.Id, c1.Id], page.Select(c => c.Id));
        (page, _) = await _checks.GetPagedAsync(c => c.OwnerTenantId == owner && c.MonitorId == monitor, q => q.OrderBy(c => c.CheckedAtUtc), pageSize: 2);
        Assert.Equal([c0.Id, c1.Id], page.Select(c => c.Id));

        var recent = await _checks.GetRecentChecksForMonitorAsync(monitor, tenant, maxResults: 2);
        Assert.Equal([c2.Id, c1.Id], recent.Select(c => c.Id));
        // The window starts 30 seconds after c0, so only c1 and c2 fall inside it. The other
        // tenant's minute-4 row is inside the time span but is left out by tenant.
        var range = await _checks.GetCheckResultsAsync(monitor, t0.AddSeconds(30), t0.AddMinutes(5), tenant);
        Assert.Equal([c2.Id, c1.Id], range.Select(c => c.Id));
        Assert.Equal(c2.Id, (await _checks.GetLatestCheckResultAsync(monitor, tenant))!.Id);

        // Cleanup takes no tenant and removes one row, c0, the only result older than t0 plus 30
        // seconds.
        Assert.Equal(1, await _checks.CleanupOldCheckResultsAsync(t0.AddSeconds(30)));
        Assert.Null(await _checks.GetByIdAsync(c0.Id));
        Assert.NotNull(await _checks.GetByIdAsync(c1.Id));
    }

    [Fact]
    public async Task Tenant_queries_need_a_tenant()
    {
        var none = new TestContext(null);
        var monitor = DbObjectId.NewId();
        await Assert.ThrowsAsync<InvalidOperationException>(() => _checks.GetRecentChecksForMonitorAsync(monitor, none));
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => _checks.GetCheckResultsAsync(monitor, DateTime.MinValue, DateTime.UtcNow, none));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _checks.GetLatestCheckResultAsync(monitor, none));
    }
}
