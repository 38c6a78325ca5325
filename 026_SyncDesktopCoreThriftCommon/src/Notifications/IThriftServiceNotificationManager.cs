using Sync.Desktop.Core.Common.Interprocess;
using Sync.Desktop.Core.Thrift.Common;
using Sync.Desktop.Core.Thrift.Common.Notifications;

namespace Sync.Desktop.Core.Thrift.Common.Notifications
{
    /// <summary>
    /// Exposes methods required to manage thrift service specific system-wide notification state.
    /// Allows each thrift service to notify other processes when started and stopped.
    /// </summary>
    public interface IThriftServiceNotificationManager
    {
        /// <summary>
        /// Initializes the manager.
        /// </summary>
        /// <param name="kernelObjectNamespace">The kernel object namespace.</param>
        /// <param name="instanceID">The instance ID.</param>
        void Initialize(KernelObjectNamespace kernelObjectNamespace, string instanceID);

        /// <summary>
        /// Notifies all processes the service has started.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        void NotifyServiceStarted(ThriftServiceType serviceType);

        /// <summary>
        /// Notifies all processes the service has stopped.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        void NotifyServiceStopped(ThriftServiceType serviceType);

        /// <summary>
        /// Determines whether the specified service is running.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <returns>
        ///   <c>true</c> if the service is running; otherwise, <c>false</c>.
        /// </returns>
        bool IsServiceRunning(ThriftServiceType serviceType);

        /// <summary>
        /// Determines whether the protocol version used by the office plugin matches the expected version.
        /// </summary>
        /// <returns><c>true</c> if the versions match; otherwise, <c>false</c>.</returns>
        bool OfficePluginProtocolVersionsMatch();
    }
}
