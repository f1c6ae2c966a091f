/*
 * Tests JobRepository: record operations, deletion by query, the worker lifecycle, scoped queries
 * with paging, and cleanup of old jobs. Queries are scoped by tenant, application and namespace.
 * Add builds an Email job in Pending unless told otherwise and lets a callback change any field
 * before it is stored, so each test states only what sets its jobs apart. Results are compared by
 * JobId, in returned order, through Ids. One test points a second repository at an unreachable
 * server to show that store failures surface as exceptions rather than as false.
 */
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Jobs;
using Dravonix.Common.Jobs.Enums;
using Dravonix.Data.Jobs;
using OElite;

namespace Dravonix.Data.Tests;

public class JobRepositoryTests
{
    private readonly JobRepository _jobs;

    public JobRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _jobs = new JobRepository(centre, config);
    }

    /// <summary>
    /// The callback runs after the defaults are set, so it can replace JobType or set fields such
    /// as CreatedOnUtc and DependencyJobIds. Nothing is stored until AddAsync.
    /// </summary>
    private Task<DravonixJob> Add(string jobId, DbObjectId tenant, JobStatus status = JobStatus.Pending,
                                  Action<DravonixJob>? set = null)
    {
        var job = new DravonixJob { JobId = jobId, JobType = "Email", Status = status, OwnerTenantId = tenant };
        set?.Invoke(job);
        return _jobs.AddAsync(job);
    }

    private static string[] Ids(DravonixJobCollection jobs) => jobs.Select(j => j.JobId!).ToArray();

    [Fact]
    public async Task Job_records_add_update_get_and_delete()
    {
        var job = await _jobs.AddAsync(new DravonixJob { JobId = "job-1", JobType = "Email", OwnerTenantId = DbObjectId.NewId() });
        Assert.False(job.Id.IsNullOrEmpty());

        job.JobType = "Sms";
        await _jobs.UpdateAsync(job);
        var stored = await _jobs.GetByJobIdAsync("job-1");
        Assert.Equal(job.Id, stored!.Id);
        Assert.Equal("Sms", stored.JobType);

        Assert.True(await _jobs.DeleteAsync(job.Id));
        Assert.Null(await _jobs.GetByJobIdAsync("job-1"));
        Assert.False(await _jobs.DeleteAsync(job.Id));

        var other = await Add("job-2", DbObjectId.NewId());
        // DeleteJobAsync with only Id set removes that single job.
        Assert.True(await _jobs.DeleteJobAsync(new JobQuery { Id = other.Id }));
        Assert.Null(await _jobs.GetByJobIdAsync("job-2"));
    }

    [Fact]
    public async Task DeleteJobAsync_deletes_only_what_the_query_names()
    {
        var tenant = DbObjectId.NewId();
        await Add("a", tenant);
        await Add("b", tenant, JobStatus.Completed);
        await Add("c", tenant, JobStatus.Completed, j => j.JobType = "Sms");

        // An empty query deletes nothing and returns false. With JobType and Status both set, only
        // b matches: a is Pending and c is Sms.
        Assert.False(await _jobs.DeleteJobAsync(new JobQuery()));
        Assert.True(await _jobs.DeleteJobAsync(new JobQuery { JobType = "Email", Status = JobStatus.Completed }));

        Assert.Null(await _jobs.GetByJobIdAsync("b"));
        Assert.NotNull(await _jobs.GetByJobIdAsync("a"));
        Assert.NotNull(await _jobs.GetByJobIdAsync("c"));

        // Port 1 with a 100 ms serverSelectionTimeoutMS makes the MongoDB driver give up quickly.
        // The resulting TimeoutException must propagate out of DeleteJobAsync instead of being
        // turned into false.
        var down = new DravonixAppConfig { MongoConnectionString = "mongodb://127.0.0.1:1/?serverSelectionTimeoutMS=100", DatabaseName = "down" };
        await Assert.ThrowsAsync<TimeoutException>(() => new JobRepository(new DravonixDbCentre(down), down).DeleteJobAsync(new JobQuery { JobType = "Email" }));
    }

    [Fact]
    public async Task Job_lifecycle_assign_start_complete_fail_and_retry()
    {
        var job = await Add("job-1", DbObjectId.NewId(), JobStatus.Queued);

        Assert.True(await _jobs.AssignToWorkerAsync(job.Id, "w1"));
        Assert.Equal("w1", (await _jobs.GetByJobIdAsync("job-1"))!.WorkerId);

        // Starting takes its own worker id, overwrites w1 with w2, and moves the job to
        // Processing.
        Assert.True(await _jobs.MarkAsStartedAsync(job.Id, "w2"));
        job = (await _jobs.GetByJobIdAsync("job-1"))!;
        Assert.Equal((JobStatus.Processing, "w2"), (job.Status, job.WorkerId));
        // Backdating StartedOnUtc by one minute gives completion a measurable duration.
        job.StartedOnUtc = DateTime.UtcNow.AddMinutes(-1);
        await _jobs.UpdateJobAsync(job);

        // The result object is stored as JSON text. ExecutionDurationMs spans StartedOnUtc to
        // completion: about 60 000 ms, with 10 seconds of slack.
        Assert.True(await _jobs.MarkAsCompletedAsync(job.Id, new { Sent = 3 }));
        job = (await _jobs.GetByJobIdAsync("job-1"))!;
        Assert.Equal((JobStatus.Completed, "{\"Sent\":3}"), (job.Status, job.Result));
        Assert.InRange(job.ExecutionDurationMs!.Value, 60_000, 70_000);

        // Failing an already completed job is still accepted, and the duration is measured from
        // the same start time.
        Assert.True(await _jobs.MarkAsFailedAsync(job.Id, "boom", "trace"));
        job = (await _jobs.GetByJobIdAsync("job-1"))!;
        Assert.Equal((JobStatus.Failed, "boom", "trace"), (job.Status, job.ErrorMessage, job.StackTrace));
        Assert.InRange(job.ExecutionDurationMs!.Value, 60_000, 70_000);

        // A retry sets the job back to Queued and adds one to RetryCount.
        Assert.True(await _jobs.IncrementRetryCountAsync(job.Id));
        job = (await _jobs.GetByJobIdAsync("job-1"))!;
        Assert.Equal((JobStatus.Queued, 1), (job.Status, job.RetryCount));
        // All eight concurrent increments must land, giving 1 + 8 = 9, so none may be lost to a
        // read-then-write race.
        await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => _jobs.IncrementRetryCountAsync(job.Id)));
        Assert.Equal(9, (await _jobs.GetByJobIdAsync("job-1"))!.RetryCount);
    }

    [Fact]
    public async Task Job_lifecycle_changes_of_an_unknown_id_return_false()
    {
        var id = DbObjectId.NewId();
        Assert.False(await _jobs.AssignToWorkerAsync(id, "w"));
        Assert.False(await _jobs.MarkAsStartedAsync(id, "w"));
        Assert.False(await _jobs.MarkAsCompletedAsync(id));
        Assert.False(await _jobs.MarkAsFailedAsync(id, "e"));
        Assert.False(await _jobs.IncrementRetryCountAsync(id));
    }

    [Fact]
    public async Task Job_queries_narrow_by_each_criterion_within_the_tenant_and_application()
    {
        var (tenant, app, wf, parent) = (DbObjectId.NewId(), DbObjectId.NewId(), DbObjectId.NewId(), DbObjectId.NewId());
        var t0 = DateTime.UtcNow.AddMinutes(-10);
        var minute = 0;
        // Each job gets application app, namespace "ns" and a creation time one minute after the
        // previous one, from a at t0 + 1 to h at t0 + 8. The per-job callback runs afterwards and
        // may override these, as e does for the application and f for the namespace.
        Task<DravonixJob> Job(string id, DbObjectId owner, JobStatus status, Action<DravonixJob> set)
            => Add(id, owner, status, j =>
            {
                (j.OwnerApplicationId, j.Namespace, j.CreatedOnUtc) = (app, "ns", t0.AddMinutes(++minute));
                set(j);
            });
        var other = DbObjectId.NewId();
        // Sets queue q1, workflow wf and parent together. Jobs e, f and g share all three, so only
        // tenant, application or namespace sets them apart.
        Action<DravonixJob> all = j => (j.QueueName, j.WorkflowId, j.ParentJobId) = ("q1", wf, parent);
        await Job("a", tenant, JobStatus.Pending, j => (j.QueueName, j.WorkflowId, j.Priority) = ("q1", wf, 3));
        await Job("b", tenant, JobStatus.Pending, j => (j.QueueName, j.ParentJobId, j.Priority) = ("q1", parent, 1));
        await Job("c", tenant, JobStatus.Scheduled, j => (j.JobType, j.ScheduledForUtc, j.WorkflowId) = ("Sms", t0, wf));
        await Job("d", tenant, JobStatus.Scheduled, j => (j.JobType, j.ScheduledForUtc) = ("Sms", t0.AddHours(1)));
        await Job("e", tenant, JobStatus.Pending, j => { all(j); (j.OwnerApplicationId, j.Priority) = (other, 4); });
        await Job("f", tenant, JobStatus.Pending, j => { all(j); (j.Namespace, j.Priority) = ("x", 5); });
        await Job("g", other, JobStatus.Pending, all);
        await Job("h", other, JobStatus.Scheduled, j => (j.JobType, j.ScheduledForUtc) = ("Sms", t0));
        // Context for tenant, application app and namespace "ns"; the tenant-only queries use just
        // its tenant.
        var ctx = new TestContext(tenant, app, "ns");

        // Tenant-wide, newest first: f (6), e (5), b (2), a (1). Job g is in the other tenant.
        Assert.Equal(["f", "e", "b", "a"], Ids(await _jobs.GetByStatusAsync(JobStatus.Pending, ctx)));
        Assert.Equal(["d", "c"], Ids(await _jobs.GetByTypeAsync("Sms", ctx)));
        Assert.Equal(["f", "e", "b", "a"], Ids(await _jobs.GetByQueueAsync("q1", ctx)));
        // Pending jobs come in ascending Priority order, b (1), a (3), e (4), f (5), not in
        // creation order.
        Assert.Equal(["b", "a", "e", "f"], Ids(await _jobs.GetPendingJobsAsync(ctx)));
        // Only c is scheduled at or before now. Job d is due at t0 + 1 hour, about 50 minutes
        // ahead, and h belongs to the other tenant.
        Assert.Equal(["c"], Ids(await _jobs.GetScheduledJobsAsync(DateTime.UtcNow, ctx)));
        // Workflow and child queries list oldest first. By workflow: a (1), c (3), e (5), f (6).
        // Children by ParentJobId are b (2), e and f.
        Assert.Equal(["a", "c", "e", "f"], Ids(await _jobs.GetByWorkflowIdAsync(wf, ctx)));
        Assert.Equal(["b", "e", "f"], Ids(await _jobs.GetChildJobsAsync(parent, ctx)));

        // The ForCurrentApplication variants also require application app and namespace "ns". That
        // drops e (other application) and f (namespace "x").
        Assert.Equal(["b", "a"], Ids(await _jobs.GetByStatusForCurrentApplicationAsync(JobStatus.Pending, ctx, ctx)));
        Assert.Equal(["d", "c"], Ids(await _jobs.GetByTypeForCurrentApplicationAsync("Sms", ctx, ctx)));
        Assert.Equal(["b", "a"], Ids(await _jobs.GetByQueueForCurrentApplicationAsync("q1", ctx, ctx)));
        Assert.Equal(["b", "a"], Ids(await _jobs.GetPendingJobsForCurrentApplicationAsync(ctx, ctx)));
        Assert.Equal(["a", "c"], Ids(await _jobs.GetByWorkflowIdForCurrentApplicationAsync(wf, ctx, ctx)));
        Assert.Equal(["b"], Ids(await _jobs.GetChildJobsForCurrentApplicationAsync(parent, ctx, ctx)));
        await Assert.ThrowsAsync<InvalidOperationException>(() => _jobs.GetByStatusAsync(JobStatus.Pending, new TestContext(null)));

        // pageNumber is 1-based: with 3 per page, f, e and b fill page 1 and a is left for page 2.
        // TotalRecordsCount still reports all 4.
        var page = await _jobs.GetByStatusAsync(JobStatus.Pending, ctx, pageNumber: 2, pageSize: 3);
        Assert.Equal(["a"], Ids(page));
        Assert.Equal(4, page.TotalRecordsCount);
        // PageIndex here is 0-based. The tenant's Email jobs in ascending order are a, b, e and f,
        // so index 1 with size 2 yields e and f.
        page = await _jobs.QueryJobsAsync(new JobQuery
        {
            JobType = "Email", OwnerTenantId = tenant.ToString(), PageIndex = 1, PageSize = 2, SortDirection = "asc"
        });
        Assert.Equal(["e", "f"], Ids(page));
        Assert.Equal(4, page.TotalRecordsCount);
    }

    [Fact]
    public async Task Cleanup_deletes_old_jobs_in_the_listed_statuses_and_child_jobs_stay_in_the_tenant()
    {
        var tenant = DbObjectId.NewId();
        var old = DateTime.UtcNow.AddDays(-40);
        await Add("old-done", tenant, JobStatus.Completed, j => j.CreatedOnUtc = old);
        await Add("old-failed", tenant, JobStatus.Failed, j => j.CreatedOnUtc = old);
        await Add("old-pending", tenant, JobStatus.Pending, j => j.CreatedOnUtc = old);
        await Add("new-done", tenant, JobStatus.Completed);

        var cutoff = DateTime.UtcNow.AddDays(-30);
        // By default the candidates older than the cutoff are old-done and old-failed. With
        // maxResults 1 only one of them is deleted, and the next call removes the other, leaving
        // old-pending and new-done.
        Assert.Equal(1, await _jobs.CleanupOldJobsAsync(cutoff, maxResults: 1));
        Assert.Equal(1, await _jobs.CleanupOldJobsAsync(cutoff));
        Assert.Null(await _jobs.GetByJobIdAsync("old-failed"));
        Assert.NotNull(await _jobs.GetByJobIdAsync("old-pending"));
        Assert.NotNull(await _jobs.GetByJobIdAsync("new-done"));
        // Passing a list of statuses replaces the default set, so old Pending jobs become
        // eligible.
        Assert.Equal(1, await _jobs.CleanupOldJobsAsync(cutoff, [JobStatus.Pending]));
        Assert.Null(await _jobs.GetByJobIdAsync("old-pending"));

        var parent = DbObjectId.NewId();
        await Add("child", tenant, set: j => j.DependencyJobIds = [DbObjectId.NewId(), parent]);
        await Add("unrelated", tenant, set: j => j.DependencyJobIds = [DbObjectId.NewId()]);
        await Add("foreign", DbObjectId.NewId(), set: j => j.DependencyJobIds = [parent]);
        // A child is any job in the context's tenant whose DependencyJobIds contains parent, at
        // any position. Job child has no ParentJobId, so the match comes from that list. Job
        // foreign, in another tenant, is excluded.
        Assert.Equal(["child"], Ids(await _jobs.GetChildJobsForCurrentTenantAsync(parent, new TestContext(tenant))));
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => _jobs.GetChildJobsForCurrentTenantAsync(parent, new TestContext(null)));
    }
}
