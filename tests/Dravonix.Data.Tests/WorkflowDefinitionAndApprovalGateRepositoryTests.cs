/*
 * Tests two repositories that share one database per test: approval gates and workflow
 * definitions. Each is seeded for tenants _a and _b so that every tenant-scoped read can be
 * checked for rows from the other tenant. The Add helper builds a definition whose Name,
 * Description, Category, Tags and Namespace all come from the version and ns arguments, so each
 * query criterion has a distinct value to match. The tests cover pending-gate filtering, version
 * lookup and ordering, concurrent usage counting, paging and the criteria of QueryAsync.
 */
using Dravonix.Common.Workflows;
using Dravonix.Data.Workflows;
using OElite;

namespace Dravonix.Data.Tests;

public class WorkflowDefinitionAndApprovalGateRepositoryTests
{
    private readonly WorkflowDefinitionRepository _definitions;
    private readonly ApprovalGateRepository _gates;
    /// <summary>
    /// Fresh tenant ids are made for each test instance, and both tenants write into the same
    /// database.
    /// </summary>
    private readonly TestContext _a = TestContext.NewTenant(), _b = TestContext.NewTenant();

    public WorkflowDefinitionAndApprovalGateRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _definitions = new WorkflowDefinitionRepository(centre, config);
        _gates = new ApprovalGateRepository(centre, config);
    }

    private Task<WorkflowDefinition> Add(string version, TestContext ctx, int minute = 0, string type = "Checker",
                                         string ns = "web", bool active = true)
        => _definitions.AddAsync(new WorkflowDefinition
        {
            WorkflowType = type, Version = version, Name = "Site " + ns, Description = "v" + version, Category = ns, Tags = [ns],
            Namespace = ns, IsActive = active, OwnerTenantId = ctx.CurrentTenantId!.Value, CreatedOnUtc = DateTime.UtcNow.AddMinutes(minute)
        });

    [Fact]
    public async Task Approval_gates_create_get_pending_and_update()
    {
        var gate = await _gates.CreateApprovalGateAsync(new() { OwnerTenantId = _a.CurrentTenantId!.Value, IsPending = true });
        await _gates.CreateApprovalGateAsync(new() { OwnerTenantId = _a.CurrentTenantId!.Value });
        await _gates.CreateApprovalGateAsync(new() { OwnerTenantId = _b.CurrentTenantId!.Value, IsPending = true });
        Assert.Equal(gate.Id, (await _gates.GetApprovalGateByIdAsync(gate.Id.ToString()))!.Id);
        // Without a context, the pending gates of both tenants are counted, but the non-pending
        // gate of _a is not.
        Assert.Equal(2, (await _gates.GetAllPendingApprovalGatesAsync()).Count);
        Assert.Equal([gate.Id], (await _gates.GetAllPendingApprovalGatesAsync(_a)).Select(g => g.Id));

        gate.IsPending = false;
        Assert.NotNull(await _gates.UpdateApprovalGateAsync(gate));
        Assert.Empty(await _gates.GetAllPendingApprovalGatesAsync(_a));
        // An update for an id that was never stored is expected to return null.
        Assert.Null(await _gates.UpdateApprovalGateAsync(new ApprovalGate { Id = DbObjectId.NewId() }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _gates.GetAllPendingApprovalGatesAsync(new TestContext(null)));
    }

    [Fact]
    public async Task Workflow_definitions_add_get_versions_usage_and_delete()
    {
        var definition = await Add("1.9.0", _a);
        var newest = await Add("1.10.0", _a);
        await Add("1.2.0", _a);
        await Add("2.0.0", _b);
        Assert.Equal(definition.Id, (await _definitions.GetByWorkflowDefinitionIdAsync("Checker:1.9.0", _a))!.Id);
        Assert.Null(await _definitions.GetByWorkflowDefinitionIdAsync("Checker:1.9.0", _b));
        // Versions are added as 1.9.0, 1.10.0 and 1.2.0. Creation order would end at 1.2.0 and
        // string order would put 1.9.0 first, so the expected 1.10.0 requires the dotted parts to
        // be compared as numbers.
        Assert.Equal(newest.Id, (await _definitions.GetLatestVersionAsync("Checker", _a))!.Id);
        Assert.Equal(["1.10.0", "1.9.0", "1.2.0"], (await _definitions.GetVersionsAsync("Checker", _a)).Select(d => d.Version));

        Assert.True(await _definitions.IncrementUsageCountAsync(definition.Id));
        Assert.False(await _definitions.IncrementUsageCountAsync(DbObjectId.NewId()));
        // Eight concurrent increments on top of the first must all take effect to reach 9. Updates
        // lost between a read and a write would leave a lower count.
        await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => _definitions.IncrementUsageCountAsync(definition.Id)));
        Assert.Equal(9, (await _definitions.GetVersionAsync("Checker", "1.9.0", _a))!.UsageCount);

        Assert.True(await _definitions.DeleteAsync(definition.Id));
        Assert.Null(await _definitions.GetByIdAsync(definition.Id));
    }

    [Fact]
    public async Task Definition_queries_narrow_by_each_criterion_with_paging()
    {
        var web = await Add("1", _a, -3);
        var ops = await Add("2", _a, -2, "Backup", "ops");
        var idle = await Add("3", _a, -1, active: false);
        await Add("4", _b);

        // Newest first, the tenant has idle, ops and web. Page 2 of size 2 holds only web, and the
        // total of 3 leaves out _b's definition.
        var all = await _definitions.GetAllAsync(_a, 2, 2);
        Assert.Equal([web.Id], all.Select(d => d.Id));
        Assert.Equal(3, all.TotalRecordsCount);
        Assert.Equal([ops.Id], (await _definitions.GetByCategoryAsync("ops", _a)).Select(d => d.Id));
        Assert.Equal([ops.Id], (await _definitions.SearchByNameAsync("OPS", _a)).Select(d => d.Id));

        async Task<IEnumerable<DbObjectId>> Query(string? type = null, string? term = null, string? tag = null, bool? active = null,
                                                  string? ns = null)
            => (await _definitions.QueryAsync(type, null, term, tag, active, ns, _a)).Select(d => d.Id);
        Assert.Equal([idle.Id, web.Id], await Query(type: "Checker"));
        // Only idle's Description, v3, contains the term, so the match must ignore case.
        Assert.Equal([idle.Id], await Query(term: "V3"));
        Assert.Equal([ops.Id], await Query(tag: "ops"));
        Assert.Equal([idle.Id], await Query(active: false));
        Assert.Equal([ops.Id], await Query(ns: "ops"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _definitions.GetAllAsync(new TestContext(null)));
    }
}
