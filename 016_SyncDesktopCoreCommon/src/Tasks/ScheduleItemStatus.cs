/*
 * Stages of a schedule item: Scheduled, Queued, InProcess and Completed.
 */
namespace Sync.Desktop.Core.Common.Tasks
{
    public enum ScheduleItemStatus
    {
        Scheduled,
        Queued,
        InProcess,
        Completed
    }
}
