/*
 * Exercises the tenant repository: list queries by active flag, plan, creation range and expiry,
 * each also in paged form, the combined TenantQuery, targeted field updates, statistics, search
 * and bulk status changes. Tenants are created a minute apart, so unpaged lists come back newest
 * first. The Add helper uses the name as TenantId, which is how the tests find tenants again.
 */
using Dravonix.Common.Tenants;
using Dravonix.Data.Tenants;
using OElite;

namespace Dravonix.Data.Tests;

public class TenantRepositoryTests
{
    private readonly TenantRepository _tenants;
    private readonly DateTime _t0 = DateTime.UtcNow.AddMinutes(-10);

    public TenantRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _tenants = new TenantRepository(centre, config);
    }

    /// <summary>
    /// TenantId and Name both start as the given name, so renaming Name later leaves the TenantId
    /// lookup unchanged.
    /// </summary>
    private Task<DravonixTenant> Add(string name, string email, bool active, string plan, int minute, DateTime? expiry = null)
        => _tenants.CreateTenantAsync(new DravonixTenant
        {
            TenantId = name, Name = name, ContactEmail = email, IsActive = active, SubscriptionPlan = plan,
            CreatedOnUtc = _t0.AddMinutes(minute), SubscriptionExpiryUtc = expiry
        });

    private static List<DbObjectId> Ids(IEnumerable<DravonixTenant> tenants) => tenants.Select(t => t.Id).ToList();

    [Fact]
    public async Task Tenant_lists_narrow_by_status_plan_range_and_expiry_with_paging()
    {
        // a expired a day before t0; b expires in 30 days; c is inactive and has no expiry.
        var a = await Add("a", "a@x.io", true, "pro", 0, _t0.AddDays(-1));
        var b = await Add("b", "b@x.io", true, "basic", 1, _t0.AddDays(30));
        var c = await Add("c", "c@x.io", false, "pro", 2);

        Assert.Equal([b.Id, a.Id], Ids(await _tenants.GetActiveTenantsAsync()));
        Assert.Equal([c.Id, a.Id], Ids(await _tenants.GetBySubscriptionPlanAsync("pro")));
        // The range t0+1 to t0+2 includes both ends, so it keeps b and c, newest first.
        Assert.Equal([c.Id, b.Id], Ids(await _tenants.GetCreatedWithinRangeAsync(_t0.AddMinutes(1), _t0.AddMinutes(2))));
        // Only a expires before t0; c has no expiry date and is not counted as expired.
        Assert.Equal([a.Id], Ids(await _tenants.GetExpiredSubscriptionsAsync(_t0)));

        // Each paged call returns two matches; page 2 of size 1 is the older a, and for the expiry
        // call at t0+31 days page 1 is b.
        var pages = new[]
        {
            (await _tenants.GetActiveTenantsPagedAsync(2, 1), a),
            (await _tenants.GetBySubscriptionPlanPagedAsync("pro", 2, 1), a),
            (await _tenants.GetCreatedWithinRangePagedAsync(_t0, _t0.AddMinutes(1), 2, 1), a),
            (await _tenants.GetExpiredSubscriptionsPagedAsync(_t0.AddDays(31), 1, 1), b)
        };
        Assert.All(pages, p => Assert.Equal([p.Item2.Id], Ids(p.Item1.Tenants)));
        Assert.All(pages, p => Assert.Equal(2, p.Item1.TotalCount));

        // The filters combine: inactive and on the pro plan leaves only c.
        Assert.Equal([c.Id], Ids((await _tenants.QueryTenantsAsync(new TenantQuery { IsActive = false, SubscriptionPlan = "pro" })).Tenants));
    }

    [Fact]
    public async Task Tenant_records_changes_statistics_search_and_bulk_status()
    {
        var a = await Add("Acme", "ops@acme.io", true, "pro", 0);
        var b = await Add("Beta", "billing@acme.io", true, "pro", 1);
        var c = await Add("Gamma", "ops@gamma.io", true, "pro", 2);
        a.Name = "Acme Ltd";
        await _tenants.UpdateAsync(a);
        Assert.True(await _tenants.UpdateSubscriptionPlanAsync(a.Id, "gold"));
        Assert.True(await _tenants.UpdateConfigurationAsync(a.Id, new() { ["region"] = "eu" }));
        Assert.True(await _tenants.UpdateStatusAsync(a.Id, false));
        // Status updates on an unknown id report false.
        Assert.False(await _tenants.UpdateStatusAsync(DbObjectId.NewId(), false));
        var stored = (await _tenants.GetByTenantIdAsync("Acme"))!;
        Assert.Equal(("Acme Ltd", "gold", false, "eu"), (stored.Name, stored.SubscriptionPlan, stored.IsActive, stored.Configuration["region"]));
        // a was switched off above, so 2 of the 3 tenants are active.
        Assert.Equal(new Dictionary<string, long> { ["total"] = 3, ["active"] = 2, ["inactive"] = 1 },
                     await _tenants.GetTenantStatisticsAsync());

        // "ACME" matches a by name and email and b by its acme.io address regardless of case; page
        // 1 of size 1 is the newer b, out of 2.
        var (found, total) = await _tenants.SearchTenantsAsync("ACME", 1, 1);
        Assert.Equal([b.Id], Ids(found));
        Assert.Equal(2, total);
        Assert.Equal([c.Id], Ids((await _tenants.SearchTenantsAsync("gamma")).Tenants));

        // The test expects 2 even though a was already inactive.
        Assert.Equal(2, await _tenants.BulkUpdateStatusAsync([a.Id, b.Id], false));
        Assert.Equal([c.Id], Ids(await _tenants.GetActiveTenantsAsync()));

        Assert.Equal(c.Id, (await _tenants.GetByContactEmailAsync("ops@gamma.io"))!.Id);
        Assert.True(await _tenants.DeleteTenantAsync(c.Id));
        Assert.Null(await _tenants.GetByTenantIdAsync("Gamma"));
        Assert.False(await _tenants.DeleteTenantAsync(c.Id));
    }
}
