/*
 * Covers AuditLogRepository: record operations, tenant-scoped queries, paging, archiving,
 * multi-criteria search and validation of tenant ids. Most tests seed logs through Log, which
 * fixes each timestamp as a minute offset from _t0. Results are then identified by ResourceId
 * through Ids, so result order can be asserted as short label arrays. Page checks one page of
 * results and its total, which must appear both in the returned tuple and on the collection's
 * TotalRecordsCount.
 */
using Dravonix.Common.Audit;
using Dravonix.Data.Audit;
using OElite;

namespace Dravonix.Data.Tests;

public class AuditLogRepositoryTests
{
    private readonly AuditLogRepository _logs;
    /// <summary>
    /// Ten minutes in the past, so offsets of 0 to 4 minutes stay before now and ordering by time
    /// is set by the test, not by insert timing.
    /// </summary>
    private readonly DateTime _t0 = DateTime.UtcNow.AddMinutes(-10);
    private readonly DbObjectId _tenant = DbObjectId.NewId();
    private readonly DbObjectId _other = DbObjectId.NewId();

    public AuditLogRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _logs = new AuditLogRepository(centre, config);
    }

    private async Task<DravonixAuditLog> Log(DbObjectId tenant, string user, string type, bool security, int minute,
                                             string resourceId = "r1")
    {
        var log = await _logs.AddAsync(new DravonixAuditLog
        {
            OwnerTenantId = tenant, UserId = user, EventType = type, IsSecurityEvent = security,
            ResourceType = "Doc", ResourceId = resourceId
        });
        // AddAsync replaces a given Timestamp with the current time (the first test shows this),
        // so the chosen time is written by the following UpdateAsync.
        log.Timestamp = _t0.AddMinutes(minute);
        return await _logs.UpdateAsync(log);
    }

    private static string[] Ids(IEnumerable<DravonixAuditLog> logs) => logs.Select(l => l.ResourceId!).ToArray();

    private static void Page((DravonixAuditLogCollection Logs, long Total) page, long total, params string[] ids)
    {
        Assert.Equal(ids, Ids(page.Logs));
        Assert.Equal(total, page.Total);
        Assert.Equal(total, page.Logs.TotalRecordsCount);
    }

    [Fact]
    public async Task Audit_log_add_stamps_time_and_records_update_delete_and_count()
    {
        var log = await _logs.AddAsync(new DravonixAuditLog { OwnerTenantId = _tenant, UserId = "u1", Timestamp = _t0 });
        Assert.False(log.Id.IsNullOrEmpty());
        // Although _t0 was passed in, the stored Timestamp is within 30 seconds of now because
        // AddAsync stamps its own time.
        Assert.Equal(DateTime.UtcNow, (await _logs.GetByIdAsync(log.Id))!.Timestamp, TimeSpan.FromSeconds(30));
        await Log(_other, "u1", "Login", false, 1);

        log.EventType = "Logout";
        await _logs.UpdateAsync(log);
        Assert.Equal("Logout", (await _logs.GetByIdAsync(log.Id))!.EventType);
        Assert.True(await _logs.ExistsAsync(log.Id));
        // CountAsync spans all tenants and returns 2, while GetCountByTenantAsync counts only
        // _tenant and returns 1.
        Assert.Equal(2, await _logs.CountAsync());
        Assert.Equal(1, await _logs.GetCountByTenantAsync(_tenant.ToString()));

        Assert.True(await _logs.DeleteAsync(log.Id));
        Assert.False(await _logs.ExistsAsync(log.Id));
        Assert.False(await _logs.DeleteAsync(log.Id));
        Assert.Equal(0, await _logs.GetCountByTenantAsync(_tenant.ToString()));
    }

    [Fact]
    public async Task Audit_queries_narrow_to_the_tenant_and_criterion_and_archive_old_logs()
    {
        await Log(_tenant, "u1", "Login", true, 1, "a");
        await Log(_tenant, "u2", "Login", false, 2, "b");
        await Log(_tenant, "u1", "Edit", false, 3, "c");
        await Log(_tenant, "u1", "Edit", true, 4, "d");
        await Log(_other, "u1", "Login", true, 2, "e");
        var t = _tenant.ToString();

        // Results come newest first: d (minute 4), c (3), b (2), a (1). Log e belongs to _other
        // and never appears for tenant t. In the second call, 2 caps the result at the two newest.
        Assert.Equal(["d", "c", "b", "a"], Ids(await _logs.GetByTenantIdAsync(t)));
        Assert.Equal(["d", "c"], Ids(await _logs.GetByTenantIdAsync(t, 2)));
        Assert.Equal(["d", "c", "a"], Ids(await _logs.GetByUserIdAsync(t, "u1")));
        Assert.Equal(["b", "a"], Ids(await _logs.GetByEventTypeAsync(t, "Login")));
        // Security events in t are a (minute 1) and d (minute 4). Only a falls between minutes 0
        // and 3; e at minute 2 belongs to another tenant.
        Assert.Equal(["a"], Ids(await _logs.GetSecurityEventsAsync(t, _t0, _t0.AddMinutes(3))));
        // Both bounds are inclusive: b at exactly minute 2 and c at exactly minute 3 are returned.
        Assert.Equal(["c", "b"], Ids(await _logs.GetByTimeRangeAsync(t, _t0.AddMinutes(2), _t0.AddMinutes(3))));
        Assert.Equal(["b"], Ids(await _logs.GetByEntityAsync("Doc", "b", 10, t)));
        // An empty tenant id removes the tenant filter, so e (minute 2, tenant _other) falls
        // between c and a by time.
        Assert.Equal(["d", "c", "e", "a"], Ids(await _logs.GetByUserAsync("u1", 10, "")));
        Assert.Equal(["d", "c", "a"], Ids(await _logs.GetByUserAsync("u1", 10, t)));

        // Page numbers start at 1: four logs in pages of 3 leave only a on page 2, and the total
        // is still 4.
        Page(await _logs.GetByTenantIdPagedAsync(t, 2, 3), 4, "a");
        Page(await _logs.GetPagedAsync(t, "u1", pageNumber: 2, pageSize: 2), 3, "a");
        // Across every tenant the security events are d (4), e (2) and a (1). Newest first puts d
        // and e on the first page of 2. Passing an ascending order instead gives a, then e.
        Page(await _logs.GetPagedAsync(l => l.IsSecurityEvent, pageNumber: 1, pageSize: 2), 3, "d", "e");
        Page(await _logs.GetPagedAsync(l => l.IsSecurityEvent, q => q.OrderBy(l => l.Timestamp), 1, 2), 3, "a", "e");

        // A cutoff at minute 2.5 catches a (1) and b (2) in tenant t. Log e at minute 2 belongs to
        // _other and is kept, as the final count of 1 shows.
        Assert.Equal(2, await _logs.ArchiveOldLogsAsync(_t0.AddMinutes(2.5), t));
        Assert.Equal(["d", "c"], Ids(await _logs.GetByTenantIdAsync(t)));
        Assert.Equal(1, await _logs.GetCountByTenantAsync(_other.ToString()));
    }

    [Fact]
    public async Task Search_ands_every_criterion()
    {
        // Each x log differs from "hit" in exactly one criterion: tenant, user, event type,
        // security flag, or a time before (minute 0) or after (minute 4) the searched range of
        // minutes 1 to 3.
        await Log(_tenant, "u1", "Login", true, 2, "hit");
        await Log(_other, "u1", "Login", true, 2, "x1");
        await Log(_tenant, "u2", "Login", true, 2, "x2");
        await Log(_tenant, "u1", "Edit", true, 2, "x3");
        await Log(_tenant, "u1", "Login", false, 2, "x4");
        await Log(_tenant, "u1", "Login", true, 0, "x5");
        await Log(_tenant, "u1", "Login", true, 4, "x6");

        Page(await _logs.SearchAuditLogsAsync(_tenant.ToString(), "u1", "Login", _t0.AddMinutes(1), _t0.AddMinutes(3), true),
             1, "hit");
        // With no arguments the search applies no criterion and counts all seven logs across both
        // tenants.
        Assert.Equal(7, (await _logs.SearchAuditLogsAsync()).totalCount);
    }

    [Fact]
    public async Task Bad_or_blank_tenant_id_throws_argument_exception()
    {
        // Each call takes a tenant id string that is malformed or blank. Assert.ThrowsAsync
        // matches the exact type ArgumentException, so a derived exception such as
        // ArgumentNullException would fail the test. GetByUserAsync accepts "" above as meaning
        // every tenant, so its case here uses "bad".
        var calls = new Func<Task>[]
        {
            () => _logs.GetByTenantIdAsync("bad"),
            () => _logs.GetCountByTenantAsync(""),
            () => _logs.GetByUserIdAsync(" ", "u1"),
            () => _logs.GetByUserIdAsync("bad", "u1"),
            () => _logs.GetByEventTypeAsync("", "Login"),
            () => _logs.GetSecurityEventsAsync("bad", _t0, DateTime.UtcNow),
            () => _logs.GetByTimeRangeAsync(" ", _t0, DateTime.UtcNow),
            () => _logs.GetByTenantIdPagedAsync("bad"),
            () => _logs.GetByEntityAsync("Doc", "r1", 10, "bad"),
            () => _logs.GetByUserAsync("u1", 10, "bad"),
            () => _logs.GetPagedAsync("bad"),
            () => _logs.ArchiveOldLogsAsync(DateTime.UtcNow, "bad")
        };
        foreach (var call in calls)
            await Assert.ThrowsAsync<ArgumentException>(call);
    }
}
