/*
 * Tests the execution trace repository with traces for tenant a across two workflows, set on a
 * timeline around _t0. A trace of tenant b reuses TraceId x-1. Lists come back newest first by
 * CreatedOnUtc, and every tenant-scoped query must leave out b's trace even where its TraceId or
 * time matches. The test ends by checking cleanup by age, delete results and the count across all
 * tenants.
 */
using Dravonix.Common.Telemetry;
using Dravonix.Data.Telemetry;
using OElite;
using static Dravonix.Common.Telemetry.WorkflowExecutionResult;

namespace Dravonix.Data.Tests;

public class WorkflowExecutionTraceRepositoryTests
{
    private readonly WorkflowExecutionTraceRepository _traces;
    private readonly DateTime _t0 = DateTime.UtcNow.AddMinutes(-10);
    private readonly DbObjectId _wf = DbObjectId.NewId();

    public WorkflowExecutionTraceRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _traces = new WorkflowExecutionTraceRepository(centre, config);
    }

    private Task<WorkflowExecutionTrace> Add(TestContext ctx, string traceId, WorkflowExecutionResult status, int minute,
                                             DbObjectId? workflow = null)
        => _traces.AddAsync(new WorkflowExecutionTrace
        {
            TraceId = traceId, TenantId = ctx.CurrentTenantId!.Value, CreatedOnUtc = _t0.AddMinutes(minute),
            WorkflowInfo = { WorkflowId = workflow ?? _wf }, ExecutionInfo = { Status = status }
        });

    [Fact]
    public async Task Trace_records_and_queries_keep_to_the_tenant_workflow_status_and_range()
    {
        var a = TestContext.NewTenant();
        var old = await Add(a, "x-0", Completed, -60, DbObjectId.NewId());
        var t1 = await Add(a, "x-1", Running, 0);
        var t2 = await Add(a, "x-2", Running, 1);
        var t3 = await Add(a, "x-3", Running, 2, DbObjectId.NewId());
        var b = TestContext.NewTenant();
        await Add(b, "x-1", Running, 3);
        t2.ExecutionInfo.Status = Completed;
        await _traces.UpdateAsync(t2);
        Assert.Equal(Completed, (await _traces.GetByIdAsync(t2.Id)).ExecutionInfo.Status);

        // Page 1 of size 1 is the newest of a's four traces, t3. b's trace is later but belongs to
        // another tenant.
        var page = await _traces.GetPagedAsync(a, 1, 1);
        Assert.Equal([t3.Id], page.Select(t => t.Id));
        Assert.Equal(4, page.TotalRecordsCount);
        Assert.Equal([t2.Id, t1.Id], (await _traces.GetTracesForWorkflowAsync(_wf, a)).Select(t => t.Id));
        Assert.Equal(t1.Id, (await _traces.GetByTraceIdAsync("x-1", a)).Id);
        Assert.Null(await _traces.GetByTraceIdAsync("x-3", b));
        // Both bounds are inclusive here: t2 sits exactly at minute 1 and t3 at minute 2.
        Assert.Equal([t3.Id, t2.Id], (await _traces.GetTracesAsync(_t0.AddMinutes(1), _t0.AddMinutes(2), a)).Select(t => t.Id));
        // t2 was changed to Completed above, so only the Running traces t3 and t1 remain active.
        Assert.Equal([t3.Id, t1.Id], (await _traces.GetActiveTracesAsync(a)).Select(t => t.Id));
        Assert.Equal([t2.Id], (await _traces.GetTracesForWorkflowWithStatusAsync(_wf, Completed, a)).Select(t => t.Id));
        Assert.Equal([t1.Id], (await _traces.GetTracesForWorkflowAndExecutionAsync(_wf, "x-1", a)).Select(t => t.Id));

        // t1 sits exactly at _t0 and is kept, so only traces strictly older than the cutoff are
        // removed.
        Assert.Equal(1, await _traces.CleanupOldTracesAsync(_t0));
        Assert.False(await _traces.ExistsAsync(old.Id));
        Assert.True(await _traces.DeleteAsync(t1.Id));
        Assert.False(await _traces.DeleteAsync(t1.Id));
        Assert.Equal(3, await _traces.CountAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => _traces.GetActiveTracesAsync(new TestContext(null)));
    }
}
