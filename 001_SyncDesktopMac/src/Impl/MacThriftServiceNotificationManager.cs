/*
 * Provides one implementation of the TCP, named-pipe and HTTP Thrift notification interfaces in
 * which every method does nothing, so notifications are accepted and dropped.
 */
using Sync.Desktop.Core.Common.Interprocess;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Common.Notifications;

namespace Sync.Desktop.Mac.Impl
{
    public class MacThriftServiceNotificationManager : ITcpThriftServiceNotificationManager, INamedPipeThriftServiceNotificationManager, IHttpThriftServiceNotificationManager
    {
        #region Public methods

        public MacThriftServiceNotificationManager()
        {
        }

        public void Initialize(KernelObjectNamespace kernelObjectNamespace, string instanceID)
        {
        }

        public void NotifyServiceStarted(ThriftServiceType serviceType)
        {
        }

        public void NotifyServiceStopped(ThriftServiceType serviceType)
        {
        }

        /// <summary>
        /// Reports false for every service type; the protocol version check below also always
        /// returns false.
        /// </summary>
        public bool IsServiceRunning(ThriftServiceType serviceType)
        {
            return false;
        }

        public bool OfficePluginProtocolVersionsMatch()
        {
            return false;
        }

        #endregion
    }
}
