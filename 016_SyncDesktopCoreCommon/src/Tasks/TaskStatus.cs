/*
 * Five base states, 0 to 4, plus aliases; WaitingToRun is a distinct sixth value, 5, and not an
 * alias.
 */
namespace Sync.Desktop.Core.Common.Tasks
{
    public enum TaskStatus
    {
        Created,
        Running,
        Finished,
        Failed,
        Canceled,
        Succeeded = Finished,
        Success = Finished,
        Cancelled = Canceled,
        Pending = Created,
        Ready = Created,
        WaitingToRun = 5
    }
}
