/*
 * Tests InvoiceRepository and SubscriptionRepository over one shared centre. Invoices are found by
 * record Id and listed per tenant by issue date. Subscriptions are looked up, deleted and grouped
 * by a plain TenantId string and by status, and a window query picks active subscriptions close to
 * expiry. All dates are offsets from _now, captured once per test instance.
 */
using Dravonix.Common.Billing;
using Dravonix.Data.Billing;
using OElite;

namespace Dravonix.Data.Tests;

public class BillingRepositoryTests
{
    private readonly InvoiceRepository _invoices;
    private readonly SubscriptionRepository _subscriptions;
    private readonly DateTime _now = DateTime.UtcNow;

    public BillingRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _invoices = new InvoiceRepository(centre, config);
        _subscriptions = new SubscriptionRepository(centre, config);
    }

    [Fact]
    public async Task Invoices_create_get_update_and_list_by_tenant_newest_first()
    {
        var tenant = DbObjectId.NewId();
        var first = await _invoices.CreateAsync(new Invoice { OwnerTenantId = tenant, IssueDate = _now.AddDays(-3) });
        var second = await _invoices.CreateAsync(new Invoice { OwnerTenantId = tenant, IssueDate = _now.AddDays(-2) });
        await _invoices.CreateAsync(new Invoice { OwnerTenantId = DbObjectId.NewId(), IssueDate = _now });
        Assert.False(first.Id.IsNullOrEmpty());

        first.IssueDate = _now.AddDays(-1);
        await _invoices.UpdateAsync(first);
        // The one-millisecond tolerance allows for the stored time losing finer ticks on the round
        // trip.
        Assert.Equal(first.IssueDate, (await _invoices.GetByIdAsync(first.Id))!.IssueDate, TimeSpan.FromMilliseconds(1));
        // An Id that was never stored gives null, not an exception.
        Assert.Null(await _invoices.GetByIdAsync(DbObjectId.NewId()));
        // After the update, first was issued one day ago and second two days ago, so newest-first
        // puts first ahead. The other tenant's invoice is left out.
        Assert.Equal([first.Id, second.Id], (await _invoices.GetByTenantAsync(tenant.ToString())).Select(i => i.Id));
    }

    [Fact]
    public async Task Subscriptions_create_get_update_delete_and_by_status()
    {
        // Created without a Status; the expiring-soon test shows that this default counts as
        // active.
        var sub = await _subscriptions.CreateAsync(new Subscription { TenantId = "t1", ExpiryUtc = _now.AddDays(30) });
        await _subscriptions.CreateAsync(new Subscription { TenantId = "t2", Status = SubscriptionStatus.Inactive });
        Assert.False(sub.Id.IsNullOrEmpty());

        sub.Status = SubscriptionStatus.Inactive;
        await _subscriptions.UpdateAsync(sub);
        Assert.Equal(SubscriptionStatus.Inactive, (await _subscriptions.GetByTenantIdAsync("t1"))!.Status);
        // Both subscriptions are now inactive: t1 after its update, and t2 as created.
        Assert.Equal(2, (await _subscriptions.GetByStatusAsync(SubscriptionStatus.Inactive)).Count);
        Assert.Empty(await _subscriptions.GetByStatusAsync(SubscriptionStatus.Active));

        // DeleteAsync takes the tenant id string, not the record Id. It returns false once nothing
        // is left, and it leaves t2 untouched.
        Assert.True(await _subscriptions.DeleteAsync("t1"));
        Assert.Null(await _subscriptions.GetByTenantIdAsync("t1"));
        Assert.False(await _subscriptions.DeleteAsync("t1"));
        Assert.NotNull(await _subscriptions.GetByTenantIdAsync("t2"));
    }

    [Fact]
    public async Task Expiring_soon_counts_only_active_ones_inside_the_window()
    {
        await _subscriptions.CreateAsync(new Subscription { TenantId = "in", ExpiryUtc = _now.AddDays(5) });
        await _subscriptions.CreateAsync(new Subscription { TenantId = "late", ExpiryUtc = _now.AddDays(9) });
        await _subscriptions.CreateAsync(new Subscription
        {
            TenantId = "off", Status = SubscriptionStatus.Inactive, ExpiryUtc = _now.AddDays(5)
        });

        // With a window of 7 days from now, "in" (5 days) qualifies, "late" (9 days) falls
        // outside, and "off" is inside the window but inactive.
        Assert.Equal(["in"], (await _subscriptions.GetExpiringSoonAsync(7)).Select(s => s.TenantId));
    }
}
