/*
 * Tracks whether the management and sync services are running by setting and removing named
 * IpcFlag objects. Initialize must run once before anything else: it stores the namespace and
 * instance ID and creates all five flags, and every other public method throws if it has not run.
 * All public methods take the same lock, so within one instance initialization and flag changes
 * never interleave. Starting or stopping the sync service also sets or removes both protocol
 * version flags and obsoleteSyncServiceFlag. Subclasses change flag names by overriding
 * CreateFlag.
 */
namespace Sync.Desktop.Core.Thrift.Common.Notifications.Impl
{
    using System;

    using Sync.Desktop.Core.Common.Interprocess;

    public abstract class ThriftServiceNotificationManagerBase : IThriftServiceNotificationManager
    {
        private KernelObjectNamespace kernelObjectNamespace;

        private string instanceID;

        private bool isInitialized;

        /// <summary>
        /// This flag is built outside CreateFlag and without the kernel object namespace, so
        /// subclass prefixes never apply to it. It is set and removed together with the sync
        /// service flag.
        /// </summary>
        private IpcFlag obsoleteSyncServiceFlag;

        /// <summary>
        /// Shared with subclasses; the DoNotify overrides already run while the public methods hold
        /// it.
        /// </summary>
        protected readonly object Lock = new object();

        protected IpcFlag ManagementServiceFlag { get; private set; }

        protected IpcFlag SyncServiceFlag { get; private set; }

        protected IpcFlag OfficePluginProtocolVersionFlag { get; private set; }

        protected IpcFlag ShellExtensionProtocolVersionFlag { get; private set; }

        public void Initialize(KernelObjectNamespace kernelObjectNamespace, string instanceID)
        {
            lock (this.Lock)
            {
                if (this.isInitialized)
                {
                    // A second call throws instead of rebuilding the flags, so the namespace and
                    // instance ID from the first call stay in force.
                    throw new InvalidOperationException("Notification Manager is alerady initialized.");
                }

                this.kernelObjectNamespace = kernelObjectNamespace;
                this.instanceID = instanceID;

                this.InitializeFlags();

                // This is set only after every flag is created, so if a Create method throws, the
                // manager stays uninitialized and Initialize can be called again.
                this.isInitialized = true;
            }
        }

        public void NotifyServiceStarted(ThriftServiceType serviceType)
        {
            lock (this.Lock)
            {
                this.EnsureInitialized();

                this.DoNotifyServiceStarted(serviceType);
            }
        }

        public void NotifyServiceStopped(ThriftServiceType serviceType)
        {
            lock (this.Lock)
            {
                this.EnsureInitialized();

                this.DoNotifyServiceStopped(serviceType);
            }
        }

        public bool IsServiceRunning(ThriftServiceType serviceType)
        {
            lock (this.Lock)
            {
                this.EnsureInitialized();

                // The answer comes from the named flag, not from any local record of earlier
                // notices.
                return this.GetServiceFlag(serviceType).IsSet();
            }
        }

        public bool OfficePluginProtocolVersionsMatch()
        {
            lock (this.Lock)
            {
                this.EnsureInitialized();

                return this.OfficePluginProtocolVersionFlag.IsSet();
            }
        }

        protected virtual void DoNotifyServiceStarted(ThriftServiceType serviceType)
        {
            this.GetServiceFlag(serviceType).Set();

            // Only the sync service carries the protocol version flags, so a Management start
            // touches just its own flag.
            if (serviceType == ThriftServiceType.Sync)
            {
                this.OfficePluginProtocolVersionFlag.Set();
                this.ShellExtensionProtocolVersionFlag.Set();
                this.obsoleteSyncServiceFlag.Set();
            }
        }

        protected virtual void DoNotifyServiceStopped(ThriftServiceType serviceType)
        {
            this.GetServiceFlag(serviceType).Remove();

            if (serviceType == ThriftServiceType.Sync)
            {
                this.OfficePluginProtocolVersionFlag.Remove();
                this.ShellExtensionProtocolVersionFlag.Remove();
                this.obsoleteSyncServiceFlag.Remove();
            }
        }

        protected void EnsureInitialized()
        {
            if (!this.isInitialized)
            {
                throw new InvalidOperationException("Manager is not initialized.");
            }
        }

        protected IpcFlag GetServiceFlag(ThriftServiceType serviceType)
        {
            switch (serviceType)
            {
                case ThriftServiceType.Management:
                    return this.ManagementServiceFlag;
                case ThriftServiceType.Sync:
                    return this.SyncServiceFlag;
                default:
                    // Only Management and Sync have flags; any other value throws here, and so
                    // from every public method that takes a service type.
                    throw new ArgumentOutOfRangeException("serviceType");
            }
        }

        protected virtual void InitializeFlags()
        {
            this.ManagementServiceFlag = this.CreateManagementServiceFlag();
            this.SyncServiceFlag = this.CreateSyncServiceFlag();
            this.OfficePluginProtocolVersionFlag = this.CreateOfficePluginProtocolVersionFlag();
            this.ShellExtensionProtocolVersionFlag = this.CreateShellExtensionProtocolVersionFlag();
            this.obsoleteSyncServiceFlag = this.CreateObsoleteSyncServiceFlag();
        }

        protected virtual IpcFlag CreateManagementServiceFlag()
        {
            return this.CreateFlag("ManagementService_v4");
        }

        protected virtual IpcFlag CreateSyncServiceFlag()
        {
            return this.CreateFlag("SyncService_v4");
        }

        protected virtual IpcFlag CreateOfficePluginProtocolVersionFlag()
        {
            // Passes version 7 along with the name pattern, so the flag that
            // OfficePluginProtocolVersionsMatch tests is tied to that version.
            return this.CreateFlag("OfficePluginProtocolVersion_{0}", 7);
        }

        protected virtual IpcFlag CreateShellExtensionProtocolVersionFlag()
        {
            // Here the event name is itself a format argument, so the NamedPipe subclass's prefix
            // goes in front of the "{0}_{1}" pattern rather than in front of the name.
            return this.CreateFlag("{0}_{1}", "ShellExtensionsProtocolVersionEvent", 5);
        }

        /// <summary>
        /// Every name uses the stored namespace and instance ID, so this must run only after
        /// Initialize has stored them, as InitializeFlags does.
        /// </summary>
        protected virtual IpcFlag CreateFlag(string format, params object[] args)
        {
            var builder = IpcObjectNameBuilder.Create(format, args)
                .WithKernelObjectNamespace(this.kernelObjectNamespace)
                .WithInstanceID(this.instanceID);

            return new IpcFlag(builder.Build());
        }

        private IpcFlag CreateObsoleteSyncServiceFlag()
        {
            return new IpcFlag(IpcObjectNameBuilder.Create("RpcServerEvent_v3").WithInstanceID(this.instanceID).Build());
        }
    }
}
