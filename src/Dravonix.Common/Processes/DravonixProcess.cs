/*
 * Holds process records with a string process id, a Running or Stopped status and an owner tenant,
 * together with their collection type. It also defines a query type that carries a process id, a
 * status, the owner tenant as a string and a creation date range.
 */
using Dravonix.Common.Processes.Enums;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Processes;

public class DravonixProcess
{
    public DbObjectId Id { get; set; }
    public string? ProcessId { get; set; }
    public ProcessStatus Status { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DateTime CreatedOnUtc { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class DravonixProcessCollection : EntityCollection<DravonixProcess>
{
}

public class ProcessQuery : EntityQuery
{
    public string? ProcessId { get; set; }
    public ProcessStatus? Status { get; set; }
    public string? OwnerTenantId { get; set; }
    public DateTime? CreatedFrom { get; set; }
    public DateTime? CreatedTo { get; set; }
}
