/*
 * Nine distinct states run from Created to Failed. Every other name is an alias, so Started, Ready
 * and Busy all equal Running and cannot be told apart by value.
 */
namespace Sync.Desktop.Core.Common.Services
{
    public enum ServiceStatus
    {
        Created,
        Starting,
        Running,
        Suspending,
        Suspended,
        Resuming,
        Stopping,
        Stopped,
        Failed,
        Undefined = Created,
        StartRequested = Starting,
        Started = Running,
        Ready = Running,
        Busy = Running,
        Paused = Suspended,
        Disabled = Suspended,
        ResumeRequested = Resuming,
        StopRequested = Stopping
    }
}
