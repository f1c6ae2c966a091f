/*
 * Exercises the notification template repository: records, tenant-scoped filters, case-insensitive
 * search over several text fields, usage counting under concurrency, protection of system
 * templates, and choosing the template for a channel and trigger. The Add helper stamps channel,
 * trigger, active flag and tenant onto each template, with defaults of Email, IncidentCreated,
 * active and the shared tenant, so each test states only what it varies. Templates under random
 * tenants check tenant isolation, except where a system template is expected to serve as a
 * fallback across tenants.
 */
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data.Monitoring;
using OElite;
using static Dravonix.Common.Monitoring.Enums.NotificationChannelType;
using static Dravonix.Common.Monitoring.Enums.NotificationTrigger;

namespace Dravonix.Data.Tests;

public class NotificationTemplateRepositoryTests
{
    private readonly NotificationTemplateRepository _templates;
    private readonly TestContext _tenant = TestContext.NewTenant();

    public NotificationTemplateRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _templates = new NotificationTemplateRepository(centre, config);
    }

    /// <summary>
    /// Overwrites these four fields on the template passed in before adding it, so values set on
    /// them in an initializer would be lost.
    /// </summary>
    private Task<NotificationTemplate> Add(NotificationTemplate template, NotificationChannelType channel = Email,
        NotificationTrigger trigger = IncidentCreated, bool active = true, DbObjectId? tenant = null)
    {
        template.ChannelType = channel;
        template.Trigger = trigger;
        template.IsActive = active;
        template.OwnerTenantId = tenant ?? _tenant.CurrentTenantId!.Value;
        return _templates.AddAsync(template);
    }

    [Fact]
    public async Task Templates_add_update_query_count_usage_and_delete()
    {
        var down = await Add(new() { Name = "Down" });
        // This one differs from "Down" on every filtered axis: Webhook, IncidentResolved and
        // inactive.
        var up = await Add(new() { Name = "Up" }, Webhook, IncidentResolved, active: false);
        await Add(new() { Name = "Other" }, tenant: DbObjectId.NewId());

        up.Subject = "Service restored";
        await _templates.UpdateAsync(up);
        Assert.Equal("Service restored", (await _templates.GetByIdAsync(up.Id)).Subject);

        var (page, total) = await _templates.GetPagedAsync(t => t.OwnerTenantId == _tenant.CurrentTenantId!.Value, pageSize: 1);
        Assert.Single(page);
        Assert.Equal(2, total);
        (page, _) = await _templates.GetPagedAsync(t => t.OwnerTenantId == _tenant.CurrentTenantId!.Value, q => q.OrderBy(t => t.Name), pageSize: 1);
        Assert.Equal(down.Id, Assert.Single(page).Id);
        Assert.Equal(2, (await _templates.GetTemplatesForTenantAsync(_tenant)).Count);
        Assert.Equal(down.Id, Assert.Single(await _templates.GetByChannelTypeAsync(Email, _tenant)).Id);
        Assert.Equal(up.Id, Assert.Single(await _templates.GetByTriggerAsync(IncidentResolved, _tenant)).Id);
        Assert.Equal(down.Id, Assert.Single(await _templates.GetActiveTemplatesAsync(_tenant)).Id);
        // The Subject set by the update is searchable, and the upper-case term still matches it.
        Assert.Equal(up.Id, Assert.Single(await _templates.SearchTemplatesAsync("RESTORED", _tenant)).Id);

        Assert.True(await _templates.IncrementUsageCountAsync(down.Id));
        Assert.True(await _templates.IncrementUsageCountAsync(down.Id));
        // Two sequential plus eight concurrent increments must total exactly 10, so no concurrent
        // increment may be lost.
        await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => _templates.IncrementUsageCountAsync(down.Id)));
        var used = await _templates.GetByIdAsync(down.Id);
        Assert.Equal(10, used.UsageCount);
        Assert.NotNull(used.LastUsedUtc);
        // An unknown id makes the increment report false.
        Assert.False(await _templates.IncrementUsageCountAsync(DbObjectId.NewId()));

        Assert.True(await _templates.DeleteAsync(down.Id));
        Assert.False(await _templates.ExistsAsync(down.Id));
        // CountAsync covers all tenants: three added, one deleted, two left.
        Assert.Equal(2, await _templates.CountAsync());
    }

    [Fact]
    public async Task A_system_template_is_not_deleted()
    {
        var system = await Add(new() { Name = "Default", IsSystem = true });
        // Delete reports false for a system template and leaves it in place.
        Assert.False(await _templates.DeleteAsync(system.Id));
        Assert.True(await _templates.ExistsAsync(system.Id));
    }

    [Fact]
    public async Task Choice_takes_the_tenants_active_template_else_the_system_one()
    {
        // This system template belongs to a random tenant, yet it is still chosen for the shared
        // tenant below.
        var system = await Add(new() { IsSystem = true }, tenant: DbObjectId.NewId());
        await Add(new() { Name = "Paused" }, active: false);
        // Neither local template qualifies for Email and IncidentCreated: one is inactive, the
        // other is a webhook.
        await Add(new() { Name = "Hook" }, Webhook);
        Assert.Equal(system.Id, (await _templates.GetTemplateForChannelAndTriggerAsync(Email, IncidentCreated, _tenant))!.Id);
        // No template of any kind exists for IncidentResolved, so the choice is null.
        Assert.Null(await _templates.GetTemplateForChannelAndTriggerAsync(Email, IncidentResolved, _tenant));

        // Once the tenant has an active template of its own for the pair, it takes precedence over
        // the system one.
        var own = await Add(new() { Name = "Own" });
        Assert.Equal(own.Id, (await _templates.GetTemplateForChannelAndTriggerAsync(Email, IncidentCreated, _tenant))!.Id);
    }

    [Fact]
    public async Task Search_matches_any_text_field_ignoring_case_for_the_tenant_only()
    {
        // Each hit matches through a different field (Name, Description, Subject, Body, Tags) and
        // in mixed case.
        NotificationTemplate[] hits = [new() { Name = "xOUTAGEx" }, new() { Description = "outage" },
            new() { Subject = "Outage" }, new() { Body = "an outage" }, new() { Tags = ["major-outage"] }];
        foreach (var hit in hits)
            await Add(hit);
        await Add(new() { Name = "Recovery", Tags = ["ok"] });
        await Add(new() { Name = "Outage" }, tenant: DbObjectId.NewId());

        var found = await _templates.SearchTemplatesAsync("outage", _tenant);
        // Results are compared as sorted id strings because the search order is not asserted.
        Assert.Equal(hits.Select(t => t.Id.ToString()).Order(), found.Select(t => t.Id.ToString()).Order());
        // The third argument caps the result: five matches, limit 2, two returned.
        Assert.Equal(2, (await _templates.SearchTemplatesAsync("outage", _tenant, 2)).Count);
    }

    [Fact]
    public async Task Tenant_queries_throw_without_a_tenant_context()
    {
        var none = new TestContext(null);
        Func<Task>[] calls =
        [
            () => _templates.GetTemplatesForTenantAsync(none),
            () => _templates.GetByChannelTypeAsync(Email, none),
            () => _templates.GetByTriggerAsync(IncidentCreated, none),
            () => _templates.GetTemplateForChannelAndTriggerAsync(Email, IncidentCreated, none),
            () => _templates.GetActiveTemplatesAsync(none),
            () => _templates.SearchTemplatesAsync("x", none)
        ];
        foreach (var call in calls)
            await Assert.ThrowsAsync<InvalidOperationException>(call);
    }
}
