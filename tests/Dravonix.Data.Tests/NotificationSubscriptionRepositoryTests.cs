/*
 * Exercises the notification subscription repository: records, tenant and status-page queries,
 * lookup by email, case-insensitive search, active subscriber counts, and the token-driven verify
 * and unsubscribe flow. The shared tenant and default status page are fields, and the Add helper
 * derives both tokens from the email address so that tests can look them up again. Records placed
 * under a random tenant or another page check that each filter holds. The last test expects all
 * six tenant-scoped calls to throw InvalidOperationException without a tenant.
 */
using Dravonix.Common.Monitoring;
using Dravonix.Data.Monitoring;
using OElite;

namespace Dravonix.Data.Tests;

public class NotificationSubscriptionRepositoryTests
{
    private readonly NotificationSubscriptionRepository _subs;
    private readonly TestContext _tenant = TestContext.NewTenant();
    /// <summary>
    /// Default status page for subscriptions made by Add; a test passes another id to put one
    /// elsewhere.
    /// </summary>
    private readonly DbObjectId _page = DbObjectId.NewId();

    public NotificationSubscriptionRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _subs = new NotificationSubscriptionRepository(centre, config);
    }

    /// <summary>
    /// The verification token is "v-" plus the email and the unsubscribe token is "u-" plus the
    /// email, so each is predictable; the tenant defaults to the shared tenant.
    /// </summary>
    private Task<NotificationSubscription> Add(string email, DbObjectId? page = null, bool active = true, DbObjectId? tenant = null) =>
        _subs.AddAsync(new NotificationSubscription
        {
            Email = email, StatusPageId = page ?? _page, IsActive = active,
            OwnerTenantId = tenant ?? _tenant.CurrentTenantId!.Value,
            EmailVerificationToken = "v-" + email, UnsubscribeToken = "u-" + email
        });

    [Fact]
    public async Task Subscriptions_add_update_query_count_and_delete()
    {
        var ann = await Add("ann@example.com");
        var bob = await Add("bob@example.com", DbObjectId.NewId());
        // The same address under another tenant must not be returned by the tenant-scoped lookups
        // below.
        await Add("ann@example.com", tenant: DbObjectId.NewId());

        bob.IsActive = false;
        await _subs.UpdateAsync(bob);
        Assert.False((await _subs.GetByIdAsync(bob.Id)).IsActive);

        // The total of 2 counts ann and bob, while the other tenant's ann is filtered out.
        var (items, total) = await _subs.GetPagedAsync(s => s.OwnerTenantId == _tenant.CurrentTenantId!.Value, pageSize: 1);
        Assert.Single(items);
        Assert.Equal(2, total);
        (items, _) = await _subs.GetPagedAsync(s => s.OwnerTenantId == _tenant.CurrentTenantId!.Value, q => q.OrderBy(s => s.Email), pageSize: 1);
        Assert.Equal(ann.Id, Assert.Single(items).Id);
        Assert.Equal(2, (await _subs.GetSubscriptionsForTenantAsync(_tenant)).Count);
        Assert.Equal(ann.Id, Assert.Single(await _subs.GetByStatusPageIdAsync(_page, _tenant)).Id);
        Assert.Equal(ann.Id, Assert.Single(await _subs.GetActiveSubscriptionsAsync(_tenant)).Id);
        // Email, page and tenant together pick exactly ann, not the other tenant's record with the
        // same address.
        Assert.Equal(ann.Id, (await _subs.GetByEmailAsync("ann@example.com", _page, _tenant)).Id);
        // The upper-case term finds a lower-case address, so the search ignores case.
        Assert.Equal(ann.Id, Assert.Single(await _subs.SearchSubscribersAsync("ANN@", _tenant)).Id);
        Assert.Equal(1, await _subs.GetSubscriberCountByStatusPageAsync(_page, _tenant));

        Assert.True(await _subs.DeleteAsync(ann.Id));
        Assert.False(await _subs.ExistsAsync(ann.Id));
        // CountAsync is not tenant-scoped: of the three records added, bob and the other tenant's
        // ann remain.
        Assert.Equal(2, await _subs.CountAsync());
    }

    [Fact]
    public async Task Subscriber_count_takes_only_active_ones_of_the_page_and_tenant()
    {
        await Add("a@example.com");
        await Add("b@example.com");
        await Add("c@example.com", active: false);
        await Add("d@example.com", DbObjectId.NewId());
        await Add("e@example.com", tenant: DbObjectId.NewId());
        // Only a and b count: c is inactive, d is on another page and e belongs to another tenant.
        Assert.Equal(2, await _subs.GetSubscriberCountByStatusPageAsync(_page, _tenant));
    }

    [Fact]
    public async Task Email_is_verified_and_unsubscribed_by_token()
    {
        var sub = await Add("ann@example.com");
        // Unknown tokens make both calls report false.
        Assert.False(await _subs.VerifyEmailAsync("v-nobody"));
        Assert.False(await _subs.UnsubscribeAsync("u-nobody"));

        Assert.True(await _subs.VerifyEmailAsync("v-ann@example.com"));
        var verified = await _subs.GetByVerificationTokenAsync("v-ann@example.com");
        Assert.True(verified.IsEmailVerified);
        Assert.NotNull(verified.EmailVerifiedOnUtc);
        // Verifying leaves the subscription active.
        Assert.True(verified.IsActive);

        Assert.True(await _subs.UnsubscribeAsync("u-ann@example.com"));
        var gone = await _subs.GetByUnsubscribeTokenAsync("u-ann@example.com");
        Assert.Equal(sub.Id, gone.Id);
        // Unsubscribing keeps the record, so it can still be found by token, but marks it
        // inactive.
        Assert.False(gone.IsActive);
    }

    [Fact]
    public async Task Tenant_queries_throw_without_a_tenant_context()
    {
        var none = new TestContext(null);
        Func<Task>[] calls =
        [
            () => _subs.GetSubscriptionsForTenantAsync(none),
            () => _subs.GetByStatusPageIdAsync(_page, none),
            () => _subs.GetActiveSubscriptionsAsync(none),
            () => _subs.GetByEmailAsync("a@example.com", _page, none),
            () => _subs.SearchSubscribersAsync("a", none),
            () => _subs.GetSubscriberCountByStatusPageAsync(_page, none)
        ];
        foreach (var call in calls)
            await Assert.ThrowsAsync<InvalidOperationException>(call);
    }
}
