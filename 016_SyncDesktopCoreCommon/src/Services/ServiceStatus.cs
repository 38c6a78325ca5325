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
        Failed
    }
}
