/*
 * Checks ApplicationRepository and NamespaceRepository, which are built over one shared centre and
 * config. Applications take a tenant context on every call, so reads, updates and deletes made
 * from another tenant behave as if the record were absent. Namespaces are added, updated, fetched
 * by Id and deleted without a context; only the lookups by namespace id or application id are
 * tenant-scoped. Listing by tenant or by application throws InvalidOperationException when the
 * context has no tenant.
 */
using Dravonix.Common.Applications;
using Dravonix.Common.Namespaces;
using Dravonix.Data.Applications;
using Dravonix.Data.Namespaces;

namespace Dravonix.Data.Tests;

public class ApplicationAndNamespaceRepositoryTests
{
    private readonly ApplicationRepository _apps;
    private readonly NamespaceRepository _namespaces;
    /// <summary>
    /// Two separate tenant contexts, so each test can check that _b neither sees nor changes what
    /// _a owns.
    /// </summary>
    private readonly TestContext _a = TestContext.NewTenant(), _b = TestContext.NewTenant();

    public ApplicationAndNamespaceRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _apps = new ApplicationRepository(centre, config);
        _namespaces = new NamespaceRepository(centre, config);
    }

    [Fact]
    public async Task Application_records_add_get_update_delete_and_exists()
    {
        var app = await _apps.AddAsync(new DravonixApplication { ApplicationId = "shop", OwnerTenantId = _a.CurrentTenantId!.Value });
        Assert.Equal("shop", (await _apps.GetByIdAsync(app.Id, _a))!.ApplicationId);
        // Renaming the ApplicationId and updating makes the record findable under "store" and no
        // longer under "shop".
        app.ApplicationId = "store";
        Assert.NotNull(await _apps.UpdateAsync(app, _a));
        Assert.Equal(app.Id, (await _apps.GetByApplicationIdAsync("store", _a))!.Id);
        Assert.Equal([app.Id], (await _apps.GetByTenantAsync(_a)).Select(x => x.Id));
        Assert.True(await _apps.ApplicationIdExistsAsync("store", _a));

        // Tenant _b gets null, null and false for a record it does not own, rather than an
        // exception.
        Assert.Null(await _apps.GetByIdAsync(app.Id, _b));
        Assert.Null(await _apps.UpdateAsync(app, _b));
        Assert.False(await _apps.DeleteAsync(app.Id, _b));
        Assert.True(await _apps.DeleteAsync(app.Id, _a));
        Assert.Null(await _apps.GetByApplicationIdAsync("store", _a));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _apps.GetByTenantAsync(new TestContext(null)));
    }

    [Fact]
    public async Task Namespace_records_add_get_update_delete_and_exists()
    {
        var ns = await _namespaces.AddAsync(new DravonixNamespace
        {
            NamespaceId = "eu", ApplicationId = "shop", OwnerTenantId = _a.CurrentTenantId!.Value
        });
        ns.NamespaceId = "emea";
        Assert.NotNull(await _namespaces.UpdateAsync(ns));
        // The renamed id "emea" is found together with application "shop" in tenant _a.
        Assert.Equal(ns.Id, (await _namespaces.GetByNamespaceIdAsync("emea", "shop", _a))!.Id);
        Assert.Equal([ns.Id], (await _namespaces.GetByApplicationAsync("shop", _a)).Select(x => x.Id));
        Assert.True(await _namespaces.NamespaceIdExistsAsync("emea", "shop", _a));

        // The namespace id is matched together with the application id, so "emea" under
        // application "other" is not found.
        Assert.False(await _namespaces.NamespaceIdExistsAsync("emea", "other", _a));
        Assert.Null(await _namespaces.GetByNamespaceIdAsync("emea", "shop", _b));
        Assert.True(await _namespaces.DeleteAsync(ns.Id));
        Assert.Null(await _namespaces.GetByIdAsync(ns.Id));
        // Updating a deleted namespace returns null rather than recreating it.
        Assert.Null(await _namespaces.UpdateAsync(ns));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _namespaces.GetByApplicationAsync("shop", new TestContext(null)));
    }
}
