// The caller's part: configuration, the database centre, a tenant context, and a few repository calls
// that store records and read them back.
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Jobs;
using Dravonix.Common.Jobs.Enums;
using Dravonix.Common.Monitoring;
using Dravonix.Common.Monitoring.Enums;
using Dravonix.Data;
using Dravonix.Data.Jobs;
using Dravonix.Data.Monitoring;
using OElite;

// When DRAVONIX_MONGO_CONNECTION is unset, the connection falls back to a MongoDB server on the
// local machine's default port, and all data goes to the dravonix_example database.
var config = new DravonixAppConfig
{
    MongoConnectionString = Environment.GetEnvironmentVariable("DRAVONIX_MONGO_CONNECTION") ?? "mongodb://127.0.0.1:27017",
    DatabaseName = "dravonix_example"
};
var dbCentre = new DravonixDbCentre(config);
// A new tenant id is generated on each run, so each run's records carry a tenant id of their own.
var tenant = new TenantContext(DbObjectId.NewId());
// The null-forgiving access cannot fail here because the context was just built with a value.
var tenantId = tenant.CurrentTenantId!.Value;

var monitors = new MonitorRepository(dbCentre, config);
var incidents = new IncidentRepository(dbCentre, config);
var jobs = new JobRepository(dbCentre, config);

// Each record is stamped with this same tenant id, and the same tenant context is passed to the
// reads below.
var monitor = await monitors.AddAsync(new UptimeMonitor { OwnerTenantId = tenantId, MonitorType = MonitorType.Http, IsEnabled = true });
await incidents.AddAsync(new Incident { MonitorId = monitor.Id, OwnerTenantId = tenantId, Severity = IncidentSeverity.High });
var job = await jobs.AddAsync(new DravonixJob { JobId = "report-" + tenantId, JobType = "SendReport", OwnerTenantId = tenantId });
// Start is recorded before completion, and both calls address the job by the database id of the
// record that AddAsync returned.
await jobs.MarkAsStartedAsync(job.Id, "worker-1");
await jobs.MarkAsCompletedAsync(job.Id, new { Sent = 3 });

foreach (var active in await monitors.GetActiveMonitorsAsync(tenant))
    Console.WriteLine($"Monitor {active.Id}: {active.MonitorType}, enabled {active.IsEnabled}");
foreach (var open in await incidents.GetOpenIncidentsAsync(tenant))
    Console.WriteLine($"Open incident {open.Id} on monitor {open.MonitorId}: {open.Severity}");
// The lookup uses the string JobId built above, "report-" followed by the tenant id, and the
// result is assumed to be found.
var stored = await jobs.GetByJobIdAsync(job.JobId!);
Console.WriteLine($"Job {stored!.JobId}: {stored.Status} by {stored.WorkerId}, result {stored.Result}");

internal sealed record TenantContext(DbObjectId? CurrentTenantId) : ITenantContext;
