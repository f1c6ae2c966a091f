/*
 * Exercises the process repository: records, lookup by ProcessId, tenant-scoped paging, status and
 * running queries, and the criteria query on ProcessQuery. Processes are created a minute apart
 * from a base time, which fixes the newest-first order the assertions rely on. Tenant-scoped calls
 * are expected to throw InvalidOperationException when the context has no tenant.
 */
using Dravonix.Common.Processes;
using Dravonix.Common.Processes.Enums;
using Dravonix.Data.Processes;
using OElite;

namespace Dravonix.Data.Tests;

public class ProcessRepositoryTests
{
    private readonly ProcessRepository _processes;
    private readonly DateTime _t0 = DateTime.UtcNow.AddMinutes(-10);

    public ProcessRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _processes = new ProcessRepository(centre, config);
    }

    /// <summary>
    /// The minute offset sets CreatedOnUtc, and the owner comes from the given context, which must
    /// carry a tenant.
    /// </summary>
    private Task<DravonixProcess> Add(string id, ProcessStatus status, int minute, TestContext ctx)
        => _processes.AddAsync(new DravonixProcess
        {
            ProcessId = id, Status = status, OwnerTenantId = ctx.CurrentTenantId!.Value, CreatedOnUtc = _t0.AddMinutes(minute)
        });

    [Fact]
    public async Task Process_records_and_queries_by_status_running_criteria_and_page()
    {
        var a = TestContext.NewTenant();
        var r1 = await Add("r-1", ProcessStatus.Running, 0, a);
        var r2 = await Add("r-2", ProcessStatus.Running, 1, a);
        var s1 = await Add("s-1", ProcessStatus.Running, 2, a);
        // A process under another tenant that tenant-scoped queries must leave out, but that
        // CountAsync still counts.
        await Add("b-1", ProcessStatus.Running, 3, TestContext.NewTenant());
        s1.Status = ProcessStatus.Stopped;
        await _processes.UpdateAsync(s1);
        Assert.Equal(ProcessStatus.Stopped, (await _processes.GetByProcessIdAsync("s-1"))!.Status);
        Assert.Equal("r-1", (await _processes.GetByIdAsync(r1.Id))!.ProcessId);
        Assert.Equal(4, await _processes.CountAsync());

        // Newest first, tenant a has [s1, r2, r1], so page 1 of size 1 is s1 out of 3 records.
        var page = await _processes.GetPagedAsync(a, 1, 1);
        Assert.Equal([s1.Id], page.Select(p => p.Id));
        Assert.Equal(3, page.TotalRecordsCount);
        // s1 is now stopped, so running is [r2, r1]; page 2 of size 1 is r1, and the total is 2.
        var running = await _processes.GetRunningProcessesAsync(a, 2, 1);
        Assert.Equal([r1.Id], running.Select(p => p.Id));
        Assert.Equal(2, running.TotalRecordsCount);
        Assert.Equal([s1.Id], (await _processes.GetByStatusAsync(ProcessStatus.Stopped, a)).Select(p => p.Id));

        // ProcessQuery takes the tenant id as a string.
        var tenant = a.CurrentTenantId.ToString();
        // CreatedFrom t0+1 keeps r2 (minute 1) and s1 (minute 2), so the lower bound is inclusive.
        var from = await _processes.QueryProcessesAsync(new ProcessQuery { OwnerTenantId = tenant, CreatedFrom = _t0.AddMinutes(1) });
        Assert.Equal([s1.Id, r2.Id], from.Select(p => p.Id));
        // CreatedTo t0+1 keeps r1 and r2, so the upper bound is inclusive; with page size 1 only
        // r2, the newer, is returned, out of 2.
        var to = await _processes.QueryProcessesAsync(new ProcessQuery { OwnerTenantId = tenant, CreatedTo = _t0.AddMinutes(1), PageSize = 1 });
        Assert.Equal([r2.Id], to.Select(p => p.Id));
        Assert.Equal(2, to.TotalRecordsCount);
        // A query with only ProcessId and no tenant still finds r1.
        Assert.Equal([r1.Id], (await _processes.QueryProcessesAsync(new ProcessQuery { ProcessId = "r-1" })).Select(p => p.Id));

        Assert.True(await _processes.DeleteAsync(r1.Id));
        Assert.False(await _processes.ExistsAsync(r1.Id));
        Assert.False(await _processes.DeleteAsync(r1.Id));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _processes.GetPagedAsync(new TestContext(null)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _processes.GetByStatusAsync(ProcessStatus.Running, new TestContext(null)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _processes.GetRunningProcessesAsync(new TestContext(null)));
    }
}
