/*
 * Lists a workflow's three states; Pending comes first and is therefore the default.
 */
namespace Dravonix.Common.Workflows.Enums;

public enum WorkflowStatus
{
    Pending,
    InProgress,
    Completed
}
