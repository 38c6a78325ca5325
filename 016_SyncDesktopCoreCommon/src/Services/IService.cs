/*
 * Lifecycle contract for a service: the four Can flags tell which of Start, Suspend, Resume and
 * Stop is allowed, and Status reports the current ServiceStatus.
 */
namespace Sync.Desktop.Core.Common.Services
{
    public interface IService
    {
        bool CanStart { get; }

        bool CanResume { get; }

        bool CanSuspend { get; }

        bool CanStop { get; }
        
        string DisplayName { get; }

        ServiceStatus Status { get; }

        void Resume();

        void Start();

        void Stop();

        void Suspend();
    }
}
