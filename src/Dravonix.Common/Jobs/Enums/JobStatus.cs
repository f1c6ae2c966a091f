/*
 * Lists the seven states that a job record's Status can take.
 */
namespace Dravonix.Common.Jobs.Enums;

public enum JobStatus
{
    Pending,
    Scheduled,
    Queued,
    Processing,
    Completed,
    Failed,
    Cancelled
}
