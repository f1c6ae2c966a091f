/*
 * Tests the workflow repository with workflows of one tenant plus one of another, each stamped a
 * number of minutes after _t0 so that newest-first order is predictable. The Add helper sets all
 * four linked ids to the parity of the minute, which gives odd minutes the id 1. This lets each id
 * filter in WorkflowQuery be shown to pick w1 alone. CountAsync takes no context and counts both
 * tenants, while the paging, status and active queries keep to one tenant.
 */
using Dravonix.Common.Workflows;
using Dravonix.Common.Workflows.Enums;
using Dravonix.Data.Workflows;

namespace Dravonix.Data.Tests;

public class WorkflowRepositoryTests
{
    private readonly WorkflowRepository _workflows;
    private readonly DateTime _t0 = DateTime.UtcNow.AddMinutes(-10);

    public WorkflowRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _workflows = new WorkflowRepository(centre, config);
    }

    private Task<DravonixWorkflow> Add(TestContext ctx, WorkflowStatus status, int minute)
    {
        // Even minutes give 0 and odd minutes give 1. The other tenant's minute-3 workflow also
        // gets 1 and must be filtered out by tenant.
        var id = $"{minute % 2}";
        return _workflows.AddAsync(new DravonixWorkflow
        {
            WorkflowId = "wf-" + minute, Status = status, ContentAssetId = id, DesignWorkOrderId = id, ScheduleWorkOrderId = id,
            DistributionWorkOrderId = id, OwnerTenantId = ctx.CurrentTenantId!.Value, CreatedOnUtc = _t0.AddMinutes(minute)
        });
    }

    [Fact]
    public async Task Workflow_records_add_get_update_delete_count_paged_and_query()
    {
        var a = TestContext.NewTenant();
        var w0 = await Add(a, WorkflowStatus.Pending, 0);
        var w1 = await Add(a, WorkflowStatus.Pending, 1);
        var w2 = await Add(a, WorkflowStatus.Pending, 2);
        await Add(TestContext.NewTenant(), WorkflowStatus.Pending, 3);
        w0.Status = WorkflowStatus.Completed;
        await _workflows.UpdateAsync(w0);
        Assert.Equal(WorkflowStatus.Completed, (await _workflows.GetByWorkflowIdAsync("wf-0")).Status);
        Assert.Equal("wf-1", (await _workflows.GetByIdAsync(w1.Id)).WorkflowId);
        Assert.Equal(4, await _workflows.CountAsync());

        // Newest first, page 1 of size 1 is w2. The other tenant's later row is not counted in the
        // total of 3.
        var page = await _workflows.GetPagedAsync(a, 1, 1);
        Assert.Equal([w2.Id], page.Select(w => w.Id));
        Assert.Equal(3, page.TotalRecordsCount);

        var tenant = a.CurrentTenantId.ToString();
        foreach (var q in new WorkflowQuery[] { new() { ContentAssetId = "1" }, new() { DesignWorkOrderId = "1" },
                                                new() { ScheduleWorkOrderId = "1" }, new() { DistributionWorkOrderId = "1" } })
        {
            // The query carries the tenant as a string made from the context's id.
            q.OwnerTenantId = tenant;
            Assert.Equal([w1.Id], (await _workflows.QueryWorkflowsAsync(q)).Select(w => w.Id));
        }
        // w0 is now Completed, which leaves w1 and w2 pending. Page 1 of size 1 holds the newer
        // one, w2.
        var pending = await _workflows.QueryWorkflowsAsync(new() { OwnerTenantId = tenant, Status = WorkflowStatus.Pending, PageIndex = 1, PageSize = 1 });
        Assert.Equal([w2.Id], pending.Select(w => w.Id));
        Assert.Equal(2, pending.TotalRecordsCount);

        Assert.True(await _workflows.DeleteAsync(w0.Id));
        Assert.False(await _workflows.ExistsAsync(w0.Id));
        Assert.False(await _workflows.DeleteAsync(w0.Id));
    }

    [Fact]
    public async Task Active_workflows_are_the_tenants_pending_or_in_progress_ones()
    {
        var a = TestContext.NewTenant();
        var pending = await Add(a, WorkflowStatus.Pending, 0);
        var inProgress = await Add(a, WorkflowStatus.InProgress, 1);
        var completed = await Add(a, WorkflowStatus.Completed, 2);
        await Add(TestContext.NewTenant(), WorkflowStatus.Pending, 3);

        var active = await _workflows.GetActiveWorkflowsAsync(a);
        // The completed workflow and the other tenant's pending workflow are left out, and the two
        // active ones come newest first.
        Assert.Equal([inProgress.Id, pending.Id], active.Select(w => w.Id));
        Assert.Equal(2, active.TotalRecordsCount);
        Assert.Equal([completed.Id], (await _workflows.GetByStatusAsync(WorkflowStatus.Completed, a)).Select(w => w.Id));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _workflows.GetPagedAsync(new TestContext(null)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _workflows.GetByStatusAsync(WorkflowStatus.Completed, new TestContext(null)));
    }
}
