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
    }
}
