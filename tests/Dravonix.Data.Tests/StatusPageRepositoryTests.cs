/*
 * Exercises the status page repository: records, tenant-scoped paging and listing, public lookup
 * by slug and custom domain, case-insensitive search and the last-updated stamp. The Add helper
 * sets visibility and owner, defaulting to public and the shared tenant. Pages under random
 * tenants check tenant isolation, and a private page checks that slug and domain lookups find
 * public pages only.
 */
using Dravonix.Common.Monitoring;
using Dravonix.Data.Monitoring;
using OElite;

namespace Dravonix.Data.Tests;

public class StatusPageRepositoryTests
{
    private readonly StatusPageRepository _pages;
    private readonly TestContext _tenant = TestContext.NewTenant();
    /// <summary>
    /// A fixed UTC time with no sub-second part, so the exact equality on LastUpdatedUtc below can
    /// hold after storage.
    /// </summary>
    private readonly DateTime _t0 = new(2025, 1, 1, 12, 0, 0, DateTimeKind.Utc);

    public StatusPageRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _pages = new StatusPageRepository(centre, config);
    }

    private Task<StatusPage> Add(StatusPage page, bool isPublic = true, DbObjectId? tenant = null)
    {
        page.IsPublic = isPublic;
        page.OwnerTenantId = tenant ?? _tenant.CurrentTenantId!.Value;
        return _pages.AddAsync(page);
    }

    [Fact]
    public async Task Status_pages_add_update_query_stamp_and_delete()
    {
        // live is public and newer; draft is private and older; the third page belongs to another
        // tenant.
        var live = await Add(new() { Slug = "live", CustomDomain = "status.acme.io", CreatedOnUtc = _t0.AddMinutes(1) });
        var draft = await Add(new() { Slug = "draft", CreatedOnUtc = _t0 }, isPublic: false);
        await Add(new() { Slug = "other", CreatedOnUtc = _t0 }, tenant: DbObjectId.NewId());

        draft.Title = "Draft Board";
        await _pages.UpdateAsync(draft);
        Assert.Equal("Draft Board", (await _pages.GetByIdAsync(draft.Id))!.Title);

        // Newest first, the list is [live, draft], so page 2 of size 1 is draft, out of 2.
        var (items, total) = await _pages.GetPagedAsync(p => p.OwnerTenantId == _tenant.CurrentTenantId!.Value, pageNumber: 2, pageSize: 1);
        Assert.Equal(draft.Id, Assert.Single(items).Id);
        Assert.Equal(2, total);
        (items, _) = await _pages.GetPagedAsync(p => p.OwnerTenantId == _tenant.CurrentTenantId!.Value, q => q.OrderBy(p => p.CreatedOnUtc), 2, 1);
        Assert.Equal(live.Id, Assert.Single(items).Id);
        Assert.Equal(2, (await _pages.GetStatusPagesForTenantAsync(_tenant)).Count);
        Assert.Equal(live.Id, (await _pages.GetBySlugAsync("live"))!.Id);
        // draft is private, so only live counts as published.
        Assert.Equal(live.Id, Assert.Single(await _pages.GetPublishedPagesAsync(_tenant)).Id);
        // The title set by the update is searchable, and lower-case "board" matches "Draft Board".
        Assert.Equal(draft.Id, Assert.Single(await _pages.SearchPagesAsync("board", _tenant)).Id);
        Assert.Equal(live.Id, (await _pages.GetByDomainAsync("status.acme.io"))!.Id);

        Assert.True(await _pages.UpdateLastUpdatedAsync(live.Id, _t0));
        Assert.Equal(_t0, (await _pages.GetByIdAsync(live.Id))!.LastUpdatedUtc);
        // An unknown id makes the stamp report false.
        Assert.False(await _pages.UpdateLastUpdatedAsync(DbObjectId.NewId(), _t0));

        Assert.True(await _pages.DeleteAsync(live.Id));
        Assert.False(await _pages.ExistsAsync(live.Id));
        // CountAsync spans tenants: three added, one deleted.
        Assert.Equal(2, await _pages.CountAsync());
    }

    [Fact]
    public async Task Slug_and_domain_find_public_pages_only()
    {
        await Add(new() { Slug = "hidden", CustomDomain = "hidden.acme.io" }, isPublic: false);
        // The private page is not found even by its exact slug or domain.
        Assert.Null(await _pages.GetBySlugAsync("hidden"));
        Assert.Null(await _pages.GetByDomainAsync("hidden.acme.io"));
    }

    [Fact]
    public async Task Search_matches_title_description_and_slug_ignoring_case_for_the_tenant_only()
    {
        // Each hit matches "Api" through a different field (Title, Description, Slug) and in
        // different case.
        StatusPage[] hits = [new() { Title = "API Status" }, new() { Description = "our api" }, new() { Slug = "api-eu" }];
        foreach (var hit in hits)
            await Add(hit);
        await Add(new() { Title = "Web", Slug = "web" });
        await Add(new() { Title = "API" }, tenant: DbObjectId.NewId());

        var found = await _pages.SearchPagesAsync("Api", _tenant);
        Assert.Equal(hits.Select(p => p.Id.ToString()).Order(), found.Select(p => p.Id.ToString()).Order());
        // The third argument caps the result: three matches, limit 2, two returned.
        Assert.Equal(2, (await _pages.SearchPagesAsync("Api", _tenant, 2)).Count);
    }

    [Fact]
    public async Task Tenant_queries_throw_without_a_tenant_context()
    {
        var none = new TestContext(null);
        Func<Task>[] calls =
        [
            () => _pages.GetStatusPagesForTenantAsync(none),
            () => _pages.GetPublishedPagesAsync(none),
            () => _pages.SearchPagesAsync("x", none)
        ];
        foreach (var call in calls)
            await Assert.ThrowsAsync<InvalidOperationException>(call);
    }
}
