/*
 * A runnable, cancelable unit of work with a display name and a TaskStatus.
 */
namespace Sync.Desktop.Core.Common.Tasks
{
    public interface ITask : ICancelable
    {
        string DisplayName { get; }

        TaskStatus Status { get; }

        void Run();
    }
}
