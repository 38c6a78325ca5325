/*
 * Implements the notification manager contract with no state: Initialize and the start and stop
 * notices do nothing, and both queries return true, so callers see every service as running and
 * the protocol versions as matching.
 */
namespace Sync.Desktop.Core.Thrift.Common.Notifications.Impl
{
    using Sync.Desktop.Core.Common.Interprocess;

    public class HttpThriftServiceNotificationManager : IHttpThriftServiceNotificationManager
    {
        public void Initialize(KernelObjectNamespace kernelObjectNamespace, string instanceID)
        {
            // It does nothing over Http
        }

        public void NotifyServiceStarted(ThriftServiceType serviceType)
        {
            // It does nothing over Http
        }

        public void NotifyServiceStopped(ThriftServiceType serviceType)
        {
            // It does nothing over Http
        }

        public bool IsServiceRunning(ThriftServiceType serviceType)
        {
            return true;
        }

        public bool OfficePluginProtocolVersionsMatch()    
        {
            return true;
        }
    }
}
