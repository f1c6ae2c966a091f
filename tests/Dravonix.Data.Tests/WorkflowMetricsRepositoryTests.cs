/*
 * Tests the metrics repository with records for tenant a at minutes -60 to 3 around _t0, two of
 * them under other workflows, plus one record for another tenant. GetPagedAsync sorts newest first
 * by Timestamp unless it is given an order. The other queries must keep to the tenant, the
 * workflow and the time range. GetAggregatedMetricsAsync is also expected to match on
 * TimeWindowSeconds, which is 300 unless another value is passed.
 */
using Dravonix.Common.Telemetry;
using Dravonix.Data.Telemetry;
using OElite;

namespace Dravonix.Data.Tests;

public class WorkflowMetricsRepositoryTests
{
    private readonly WorkflowMetricsRepository _metrics;
    private readonly DateTime _t0 = DateTime.UtcNow.AddMinutes(-10);
    private readonly DbObjectId _wf = DbObjectId.NewId();

    public WorkflowMetricsRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _metrics = new WorkflowMetricsRepository(centre, config);
    }

    private Task<WorkflowMetrics> Add(TestContext ctx, int minute, DbObjectId? workflow = null)
        => _metrics.AddAsync(new WorkflowMetrics
        {
            WorkflowId = workflow ?? _wf, TenantId = ctx.CurrentTenantId!.Value, Timestamp = _t0.AddMinutes(minute),
            TimeWindowSeconds = 300
        });

    [Fact]
    public async Task Metrics_records_and_queries_keep_to_the_tenant_workflow_range_and_window()
    {
        var a = TestContext.NewTenant();
        var old = await Add(a, -60, DbObjectId.NewId());
        var m1 = await Add(a, 0);
        var m2 = await Add(a, 1);
        var m3 = await Add(a, 2);
        var m4 = await Add(a, 3, DbObjectId.NewId());
        await Add(TestContext.NewTenant(), 4);
        // m2 now has a 60-second window, which sets it apart from the 300-second records in the
        // aggregate queries.
        m2.TimeWindowSeconds = 60;
        await _metrics.UpdateAsync(m2);
        Assert.Equal(60, (await _metrics.GetByIdAsync(m2.Id))!.TimeWindowSeconds);

        // Page index 1 returns the first row, which is the newest of a's five records.
        var (items, total) = await _metrics.GetPagedAsync(m => m.TenantId == a.CurrentTenantId!.Value, null, 1, 1);
        Assert.Equal([m4.Id], items.Select(m => m.Id));
        (items, _) = await _metrics.GetPagedAsync(m => m.TenantId == a.CurrentTenantId!.Value, q => q.OrderBy(m => m.Timestamp), 1, 1);
        Assert.Equal([old.Id], items.Select(m => m.Id));
        Assert.Equal(5, total);
        Assert.Equal([m3.Id, m2.Id, m1.Id], (await _metrics.GetMetricsForWorkflowAsync(_wf, a)).Select(m => m.Id));
        Assert.Equal([m4.Id, m3.Id, m2.Id], (await _metrics.GetMetricsAsync(_t0.AddMinutes(1), _t0.AddMinutes(3), a)).Select(m => m.Id));
        Assert.Equal(m3.Id, (await _metrics.GetLatestMetricsAsync(_wf, a))!.Id);

        var to = _t0.AddMinutes(4);
        Assert.Equal([m3.Id, m1.Id], (await _metrics.GetAggregatedMetricsAsync(_wf, _t0, to, a)).Select(m => m.Id));
        Assert.Equal([m2.Id], (await _metrics.GetAggregatedMetricsAsync(_wf, _t0, to, a, 60)).Select(m => m.Id));
        // From minute 1, m1 falls outside the range and m2 has a different window, which leaves
        // only m3.
        Assert.Equal([m3.Id], (await _metrics.GetAggregatedMetricsAsync(_wf, _t0.AddMinutes(1), to, a)).Select(m => m.Id));

        // m1, which sits exactly at _t0, is kept, so only old is removed.
        Assert.Equal(1, await _metrics.CleanupOldMetricsAsync(_t0));
        Assert.False(await _metrics.ExistsAsync(old.Id));
        Assert.True(await _metrics.DeleteAsync(m1.Id));
        Assert.False(await _metrics.DeleteAsync(m1.Id));
        // Six records minus old and m1 leaves m2, m3, m4 and the other tenant's row.
        Assert.Equal(4, await _metrics.CountAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => _metrics.GetLatestMetricsAsync(_wf, new TestContext(null)));
    }
}
