/*
 * xUnit tests of ApiClientRepository that seed API clients under the tenant, application and
 * namespace of one test context. They check each read, paged read, update and credential check by
 * the client ids it returns, in order. xUnit builds a new instance for each test, so each test
 * gets its own repository, random tenant and application ids, and base time _t0. The seeded
 * clients differ by tenant, application, activity, scopes and creation minute. Each assertion
 * therefore shows which of these a method filters on, and the expected order shows lists coming
 * back newest first unless the query asks otherwise.
 */
using Dravonix.Common.ApiClients;
using Dravonix.Common.ApiClients.Requests;
using Dravonix.Data.ApiClients;
using OElite;

namespace Dravonix.Data.Tests;

public class ApiClientRepositoryTests
{
    private readonly ApiClientRepository _clients;
    /// <summary>
    /// Set ten minutes back, so every seeded creation time, at most three minutes after it, is
    /// still in the past.
    /// </summary>
    private readonly DateTime _t0 = DateTime.UtcNow.AddMinutes(-10);
    private readonly TestContext _ctx = new(DbObjectId.NewId(), DbObjectId.NewId(), "n1");

    public ApiClientRepositoryTests()
    {
        // The counts asserted below, such as two clients after two adds, rely on this centre
        // holding no API clients when the test starts.
        var centre = TestDb.NewCentre(out var config);
        _clients = new ApiClientRepository(centre, config);
    }

    /// <summary>
    /// Gives each client a secret hash of "s-" plus its id and a name that is its id in upper case.
    /// Tenant and application default to the context's, so overriding one leaves the other as the
    /// context's.
    /// </summary>
    private Task<DravonixApiClient> Add(string clientId, bool active, int minute, string[] scopes,
                                        DbObjectId? tenant = null, DbObjectId? app = null) =>
        _clients.AddAsync(new DravonixApiClient
        {
            ClientId = clientId, Name = clientId.ToUpper(), ClientSecretHash = "s-" + clientId, IsActive = active,
            Scopes = [..scopes], CreatedOnUtc = _t0.AddMinutes(minute), OwnerTenantId = tenant ?? _ctx.CurrentTenantId!.Value,
            OwnerApplicationId = app ?? _ctx.CurrentApplicationId, Namespace = "n1"
        });

    /// <summary>
    /// alpha (active, read, minute 1) and beta (inactive, read and write, minute 2) belong to the
    /// context's tenant and application. gamma (active, write, minute 3) is the same tenant under
    /// another application. alpha-x (active, read and write, minute 2) belongs to another tenant
    /// but has the context's application.
    /// </summary>
    private async Task Seed()
    {
        await Add("alpha", true, 1, ["read"]);
        await Add("beta", false, 2, ["read", "write"]);
        await Add("gamma", true, 3, ["write"], app: DbObjectId.NewId());
        await Add("alpha-x", true, 2, ["read", "write"], tenant: DbObjectId.NewId());
    }

    private static string[] Ids(IEnumerable<DravonixApiClient> clients) => clients.Select(c => c.ClientId!).ToArray();

    /// <summary>
    /// Checks both the ids on the page, in order, and the total count of matches returned beside
    /// them.
    /// </summary>
    private static void Page((DravonixApiClientCollection Clients, long Total) page, long total, params string[] ids)
    {
        Assert.Equal(ids, Ids(page.Clients));
        Assert.Equal(total, page.Total);
    }

    [Fact]
    public async Task Api_client_records_add_get_update_and_delete()
    {
        var a = await Add("alpha", true, 1, ["read"]);
        var b = await Add("beta", true, 2, ["read"]);
        Assert.False(a.Id.IsNullOrEmpty());

        a.Name = "Renamed";
        await _clients.UpdateAsync(a);
        Assert.Equal("Renamed", (await _clients.GetByIdAsync(a.Id))!.Name);
        Assert.Equal(a.Id, (await _clients.GetByClientIdAsync("alpha"))!.Id);
        // The secret is passed as the same text stored in ClientSecretHash, and that text is
        // expected to match.
        Assert.Equal(a.Id, (await _clients.GetByClientIdAndSecretAsync("alpha", "s-alpha"))!.Id);
        Assert.Equal(2, await _clients.CountAsync());

        Assert.True(await _clients.DeleteAsync(a.Id));
        Assert.False(await _clients.ExistsAsync(a.Id));
        Assert.True(await _clients.ExistsAsync(b.Id));
        // Deletes through a query by ClientId rather than by Id, leaving no clients.
        Assert.True(await _clients.DeleteApiClientAsync(new ApiClientQuery { ClientId = "beta" }));
        Assert.Equal(0, await _clients.CountAsync());
    }

    [Fact]
    public async Task Api_client_queries_narrow_by_each_criterion()
    {
        await Seed();
        var ctx = _ctx;
        // Tenant-scoped lists leave out alpha-x and come newest first: gamma at minute 3, beta at
        // 2, alpha at 1.
        Assert.Equal(["gamma", "beta", "alpha"], Ids(await _clients.GetForTenantAsync(ctx)));
        Assert.Equal(["gamma", "alpha"], Ids(await _clients.GetActiveForTenantAsync(ctx)));
        Assert.Equal(["beta", "alpha"], Ids(await _clients.GetByScopeForTenantAsync("read", ctx)));
        // The window from 90 seconds to 4 minutes after _t0 leaves out alpha, created at minute 1.
        Assert.Equal(["gamma", "beta"],
            Ids(await _clients.GetCreatedWithinRangeForTenantAsync(_t0.AddSeconds(90), _t0.AddMinutes(4), ctx)));
        // Application lists need both the tenant and the application. gamma has another
        // application and alpha-x another tenant, leaving beta and alpha.
        Assert.Equal(["beta", "alpha"], Ids(await _clients.GetForApplicationAsync(ctx, ctx)));
        Assert.Equal(["alpha"], Ids(await _clients.GetActiveForApplicationAsync(ctx, ctx)));
        Assert.Equal(["beta"], Ids(await _clients.GetByScopeForApplicationAsync("write", ctx, ctx)));
        Assert.Equal(["gamma", "beta", "alpha"], Ids(await _clients.GetPagedAsync(ctx)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _clients.GetForTenantAsync(new TestContext(null)));
        // "ALPH" finds alpha whatever the case. alpha-x is left out as another tenant's, so the
        // total is 1.
        Page(await _clients.SearchClientsForTenantAsync("ALPH", ctx), 1, "alpha");
        // gamma contains "ga" but belongs to another application, so nothing matches and the total
        // is 0.
        Page(await _clients.SearchClientsForApplicationAsync("ga", ctx, ctx), 0);
        // The query names no tenant, yet alpha-x is expected. The active clients with write scope
        // are gamma and alpha-x, sorted by ClientId ascending; beta is inactive.
        Page(await _clients.QueryApiClientsAsync(new ApiClientQuery
        {
            Scope = "write", IsActive = true, SortBy = nameof(DravonixApiClient.ClientId), SortDirection = "asc"
        }), 2, "alpha-x", "gamma");
        // Ascending creation time puts alpha (minute 1) before alpha-x (minute 2), again across
        // tenants.
        Assert.Equal(["alpha", "alpha-x"], Ids(await _clients.GetApiClientsAsync(
            new ApiClientQuery { SearchTerm = "alpha", SortBy = "CreatedOnUtc", SortDirection = "asc" })));
    }

    [Fact]
    public async Task Paged_forms_honour_page_and_size_and_count_their_own_matches()
    {
        await Seed();
        var ctx = _ctx;
        // Page numbers here are one-based. Page 2 of size 2 over gamma, beta, alpha holds only
        // alpha, while the total stays 3.
        Page(await _clients.GetForTenantPagedAsync(ctx, 2, 2), 3, "alpha");
        Page(await _clients.GetActiveForTenantPagedAsync(ctx, 2, 1), 2, "alpha");
        Page(await _clients.GetByScopeForTenantPagedAsync("read", ctx, 2, 1), 2, "alpha");
        // Both ends are inclusive. beta, created exactly at the upper bound of minute 2, is
        // counted with alpha, and page 1 of size 1 holds the newer of the two, beta.
        Page(await _clients.GetCreatedWithinRangeForTenantPagedAsync(_t0, _t0.AddMinutes(2), ctx, 1, 1), 2, "beta");
        Page(await _clients.GetForApplicationPagedAsync(ctx, ctx, 1, 1), 2, "beta");
        // Only alpha is active for the application, so page 2 of size 1 is empty while the total
        // is still 1.
        Page(await _clients.GetActiveForApplicationPagedAsync(ctx, ctx, 2, 1), 1);
        Page(await _clients.GetByScopeForApplicationPagedAsync("read", ctx, ctx, 2, 1), 2, "alpha");
        // All three of the tenant's clients match "a", so page 3 of size 1 is the oldest, alpha.
        Page(await _clients.SearchClientsForTenantAsync("a", ctx, 3, 1), 3, "alpha");
        // PageIndex is zero-based, unlike the page numbers above, so index 1 of size 2 is the
        // second page. The read clients are beta and alpha-x at minute 2 and alpha at minute 1.
        // Newest first, the second page holds alpha, and the total is 3 across both tenants.
        Page(await _clients.QueryApiClientsAsync(new ApiClientQuery { Scope = "read", PageIndex = 1, PageSize = 2 }), 3, "alpha");
        // This form returns the page without a total: page 2 of size 2 is alpha.
        Assert.Equal(["alpha"], Ids(await _clients.GetPagedAsync(ctx, 2, 2)));
    }

    [Fact]
    public async Task Api_client_changes_status_usage_scopes_configuration_and_statistics()
    {
        var a = await Add("alpha", true, 1, ["read"]);
        await Add("beta", true, 2, ["read"]);
        var used = _t0.AddMinutes(5);

        // Each of these updates returns true for an existing client.
        Assert.True(await _clients.UpdateStatusAsync(a.Id, false));
        Assert.True(await _clients.UpdateLastUsedAsync(a.Id, used));
        Assert.True(await _clients.UpdateScopesAsync(a.Id, ["admin"]));
        Assert.True(await _clients.UpdateConfigurationAsync(a.Id, new() { ["mode"] = "x" }));
        var stored = (await _clients.GetByIdAsync(a.Id))!;
        Assert.False(stored.IsActive);
        // Compared within a millisecond because BSON dates keep only milliseconds, while DateTime
        // carries finer ticks.
        Assert.Equal(used, stored.LastUsedOnUtc!.Value, TimeSpan.FromMilliseconds(1));
        Assert.Equal(["admin"], stored.Scopes);
        Assert.Equal("x", stored.Configuration["mode"]);
        // An Id with no client gives false.
        Assert.False(await _clients.UpdateStatusAsync(DbObjectId.NewId(), true));

        Assert.True(await _clients.ValidateCredentialsAsync("beta", "s-beta"));
        // alpha was made inactive above, so setting it active again modifies exactly one client.
        Assert.Equal(1, await _clients.BulkUpdateStatusForTenantAsync([a.Id], true, _ctx));
        var stats = await _clients.GetClientStatisticsForTenantAsync(_ctx);
        Assert.Equal((2, 2, 0), (stats["total"], stats["active"], stats["inactive"]));
    }

    [Fact]
    public async Task Bulk_status_touches_only_the_tenants_listed_clients()
    {
        var a = await Add("alpha", true, 1, ["read"]);
        var b = await Add("beta", true, 2, ["read"]);
        var other = await Add("alpha-x", true, 3, ["read"], tenant: DbObjectId.NewId());

        // alpha-x's Id is listed but belongs to another tenant, so only alpha changes and the
        // count is 1.
        Assert.Equal(1, await _clients.BulkUpdateStatusForTenantAsync([a.Id, other.Id], false, _ctx));
        Assert.False((await _clients.GetByIdAsync(a.Id))!.IsActive);
        Assert.True((await _clients.GetByIdAsync(b.Id))!.IsActive);
        Assert.True((await _clients.GetByIdAsync(other.Id))!.IsActive);
        var stats = await _clients.GetClientStatisticsForTenantAsync(_ctx);
        // beta is active and alpha inactive; alpha-x is not counted, as it belongs to another
        // tenant.
        Assert.Equal((2, 1, 1), (stats["total"], stats["active"], stats["inactive"]));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _clients.GetClientStatisticsForTenantAsync(new TestContext(null)));
    }

    [Fact]
    public async Task Wrong_secret_or_inactive_client_fails()
    {
        await Add("alpha", true, 1, ["read"]);
        await Add("beta", false, 2, ["read"]);

        // Another client's secret does not match, and neither does an unknown client id.
        Assert.Null(await _clients.GetByClientIdAndSecretAsync("alpha", "s-beta"));
        Assert.Null(await _clients.GetByClientIdAndSecretAsync("nobody", "s-alpha"));
        Assert.False(await _clients.ValidateCredentialsAsync("alpha", "s-beta"));
        // beta's secret is right, but beta is inactive, so validation still fails.
        Assert.False(await _clients.ValidateCredentialsAsync("beta", "s-beta"));
        // Deleting an Id that no client has gives false.
        Assert.False(await _clients.DeleteAsync(DbObjectId.NewId()));
    }
}
