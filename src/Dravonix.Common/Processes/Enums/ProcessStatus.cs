/*
 * Lists a process's two states; Running comes first and is therefore the default.
 */
namespace Dravonix.Common.Processes.Enums;

public enum ProcessStatus
{
    Running,
    Stopped
}
