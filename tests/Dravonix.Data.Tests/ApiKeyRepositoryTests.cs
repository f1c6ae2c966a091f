/*
 * Exercises ApiKeyRepository. One test takes a key through create, a change of its hash, lookups
 * by hash and by user, and deletion. The other shows how the tenant context filters list queries.
 * xUnit builds a new class instance per test, so the constructor makes a new centre and repository
 * each time.
 */
using Dravonix.Common.Authentication;
using Dravonix.Data.Authentication;
using OElite;

namespace Dravonix.Data.Tests;

public class ApiKeyRepositoryTests
{
    private readonly ApiKeyRepository _keys;

    public ApiKeyRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _keys = new ApiKeyRepository(centre, config);
    }

    [Fact]
    public async Task Api_keys_create_get_update_delete_and_list()
    {
        var ctx = TestContext.NewTenant();
        var key = await _keys.CreateAsync(new ApiKey { KeyHash = "h1", UserId = "u1", OwnerTenantId = ctx.CurrentTenantId!.Value });
        Assert.False(key.Id.IsNullOrEmpty());
        await _keys.CreateAsync(new ApiKey { KeyHash = "h2", UserId = "u2", OwnerTenantId = ctx.CurrentTenantId!.Value });

        key.KeyHash = "h1b";
        await _keys.UpdateAsync(key);
        // After the update, "h1" finds nothing and "h1b" finds the same Id, so an update replaces
        // the stored hash rather than adding a second key.
        Assert.Null(await _keys.GetByHashAsync("h1"));
        Assert.Equal(key.Id, (await _keys.GetByHashAsync("h1b")).Id);
        Assert.Equal(["h1b"], (await _keys.GetApiKeysByUserAsync("u1", ctx)).Select(k => k.KeyHash));
        Assert.Equal(2, (await _keys.GetAllApiKeysAsync(ctx)).Count);

        Assert.True(await _keys.DeleteAsync(key.Id.ToString()));
        // Deleting the same Id twice gives false the second time, not an exception.
        Assert.False(await _keys.DeleteAsync(key.Id.ToString()));
        Assert.Empty(await _keys.GetByUserIdAsync("u1", ctx));
    }

    [Fact]
    public async Task Tenant_filter_applies_only_when_a_tenant_is_set()
    {
        var a = TestContext.NewTenant();
        await _keys.CreateAsync(new ApiKey { KeyHash = "a", UserId = "u", OwnerTenantId = a.CurrentTenantId!.Value });
        await _keys.CreateAsync(new ApiKey { KeyHash = "b", UserId = "u", OwnerTenantId = DbObjectId.NewId() });
        var none = new TestContext(null);

        Assert.Equal(["a"], (await _keys.GetByUserIdAsync("u", a)).Select(k => k.KeyHash));
        Assert.Equal(["a"], (await _keys.GetAllApiKeysAsync(a)).Select(k => k.KeyHash));
        // With no tenant in the context the filter is skipped rather than throwing, so both keys
        // of user "u" come back, from two different tenants.
        Assert.Equal(2, (await _keys.GetByUserIdAsync("u", none)).Count);
        Assert.Equal(2, (await _keys.GetAllApiKeysAsync(none)).Count);
    }
}
