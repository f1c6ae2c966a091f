/*
 * Tests IncidentRepository: plain record operations and paging across all tenants, then
 * tenant-scoped queries and status changes. The query test seeds three incidents for one tenant at
 * minutes 0, 2 and 4 after t0. It also adds a foreign incident at minute 3 on the same monitor,
 * which every scoped result must drop. Results are compared by Id in returned order, which for
 * these queries is newest CreatedOnUtc first. The last test requires each scoped query to throw
 * InvalidOperationException when the context carries no tenant.
 */
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Monitoring;
using OElite;

namespace Dravonix.Data.Tests;

public class IncidentRepositoryTests
{
    private readonly IncidentRepository _incidents;

    public IncidentRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _incidents = new IncidentRepository(centre, config);
    }

    [Fact]
    public async Task Incident_records_add_update_count_page_and_delete()
    {
        var t0 = DateTime.UtcNow.AddMinutes(-10);
        var first = await _incidents.AddAsync(new Incident { OwnerTenantId = DbObjectId.NewId(), CreatedOnUtc = t0 });
        var second = await _incidents.AddAsync(new Incident { OwnerTenantId = DbObjectId.NewId(), CreatedOnUtc = t0.AddMinutes(1) });

        first.Severity = IncidentSeverity.High;
        await _incidents.UpdateAsync(first);
        Assert.Equal(IncidentSeverity.High, (await _incidents.GetByIdAsync(first.Id))!.Severity);
        Assert.True(await _incidents.ExistsAsync(first.Id));
        // CountAsync counts both incidents even though they belong to different tenants.
        Assert.Equal(2, await _incidents.CountAsync());

        // With no order given, GetPagedAsync returns newest first. Second (t0 plus one minute)
        // fills the single-item page, while the total still counts both incidents.
        var (page, total) = await _incidents.GetPagedAsync(pageSize: 1);
        Assert.Equal(2, total);
        Assert.Equal(second.Id, Assert.Single(page).Id);
        // Item1 is the page collection. Sorting ascending by CreatedOnUtc brings first to the
        // front instead.
        Assert.Equal(first.Id, Assert.Single((await _incidents.GetPagedAsync(orderBy: q => q.OrderBy(i => i.CreatedOnUtc), pageSize: 1)).Item1).Id);

        Assert.True(await _incidents.DeleteAsync(first.Id));
        Assert.False(await _incidents.ExistsAsync(first.Id));
        Assert.Null(await _incidents.GetByIdAsync(first.Id));
        Assert.False(await _incidents.DeleteAsync(first.Id));
    }

    [Fact]
    public async Task Incident_queries_status_changes_and_resolve()
    {
        var tenant = TestContext.NewTenant();
        var owner = tenant.CurrentTenantId!.Value;
        var monitor = DbObjectId.NewId();
        var t0 = DateTime.UtcNow.AddMinutes(-10);
        // Local helper that gives each incident a fixed creation time of t0 plus the given
        // minutes.
        Task<Incident> Add(DbObjectId tenantId, DbObjectId monitorId, IncidentSeverity severity, int minute) =>
            _incidents.AddAsync(new Incident
            {
                OwnerTenantId = tenantId, MonitorId = monitorId, Severity = severity, CreatedOnUtc = t0.AddMinutes(minute)
            });
        var a = await Add(owner, monitor, IncidentSeverity.High, 0);
        var b = await Add(owner, DbObjectId.NewId(), IncidentSeverity.Low, 2);
        var c = await Add(owner, monitor, IncidentSeverity.Low, 4);
        await Add(DbObjectId.NewId(), monitor, IncidentSeverity.High, 3);
        static IEnumerable<DbObjectId> Ids(IncidentCollection found) => found.Select(i => i.Id);

        // New incidents count as open without any status being set.
        Assert.Equal([c.Id, b.Id, a.Id], Ids(await _incidents.GetOpenIncidentsAsync(tenant)));
        // Taken one second early so the ResolvedOnUtc range check tolerates small clock
        // differences.
        var before = DateTime.UtcNow.AddSeconds(-1);
        Assert.True(await _incidents.ResolveIncidentAsync(a.Id, "fixed"));
        var resolved = (await _incidents.GetByIdAsync(a.Id))!;
        Assert.Equal(IncidentStatus.Resolved, resolved.Status);
        Assert.Equal("fixed", resolved.ResolutionNotes);
        Assert.InRange(resolved.ResolvedOnUtc!.Value, before, DateTime.UtcNow.AddSeconds(1));
        // Resolving b through a plain status change also removes it from the open and active
        // lists. Unknown ids give false rather than throwing.
        Assert.True(await _incidents.UpdateIncidentStatusAsync(b.Id, IncidentStatus.Resolved));
        Assert.False(await _incidents.ResolveIncidentAsync(DbObjectId.NewId(), null));
        Assert.False(await _incidents.UpdateIncidentStatusAsync(DbObjectId.NewId(), IncidentStatus.Open));

        Assert.Equal([c.Id], Ids(await _incidents.GetOpenIncidentsAsync(tenant)));
        Assert.Equal([c.Id], Ids(await _incidents.GetActiveIncidentsAsync(tenant)));
        // Resolved incidents come newest first: b (minute 2), then a (minute 0).
        Assert.Equal([b.Id, a.Id], Ids(await _incidents.GetIncidentsByStatusAsync(IncidentStatus.Resolved, tenant)));
        // Both monitor queries return c and a. The foreign incident on the same monitor at minute
        // 3 is filtered out by tenant.
        Assert.Equal([c.Id, a.Id], Ids(await _incidents.GetIncidentsForMonitorAsync(monitor, tenant)));
        Assert.Equal([c.Id, a.Id], Ids(await _incidents.GetByMonitorIdAsync(monitor, tenant)));
        Assert.Equal([a.Id], Ids(await _incidents.GetBySeverityAsync(IncidentSeverity.High, tenant)));
        // The range from minute 1 to 3 holds b (2) and the foreign incident (3), so only b remains
        // after the tenant filter. Incidents a (0) and c (4) fall outside the range.
        Assert.Equal([b.Id], Ids(await _incidents.GetByDateRangeAsync(t0.AddMinutes(1), t0.AddMinutes(3), tenant)));
    }

    [Fact]
    public async Task Tenant_queries_need_a_tenant()
    {
        var none = new TestContext(null);
        var id = DbObjectId.NewId();
        await Assert.ThrowsAsync<InvalidOperationException>(() => _incidents.GetOpenIncidentsAsync(none));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _incidents.GetActiveIncidentsAsync(none));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _incidents.GetIncidentsForMonitorAsync(id, none));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _incidents.GetByMonitorIdAsync(id, none));
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => _incidents.GetIncidentsByStatusAsync(IncidentStatus.Open, none));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _incidents.GetBySeverityAsync(IncidentSeverity.Low, none));
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => _incidents.GetByDateRangeAsync(DateTime.MinValue, DateTime.UtcNow, none));
    }
}
