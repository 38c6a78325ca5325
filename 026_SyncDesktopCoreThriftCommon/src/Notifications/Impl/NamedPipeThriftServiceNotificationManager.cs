/*
 * Reuses the base manager's flag logic but puts "NamedPipe" in front of every name pattern passed
 * through CreateFlag, so these flags get names different from the TCP manager's.
 */
namespace Sync.Desktop.Core.Thrift.Common.Notifications.Impl
{
    using Sync.Desktop.Core.Common.Interprocess;

    public class NamedPipeThriftServiceNotificationManager : ThriftServiceNotificationManagerBase, INamedPipeThriftServiceNotificationManager
    {
        private const string NamedPipePrefix = "NamedPipe";

        protected override IpcFlag CreateFlag(string format, params object[] args)
        {
            return base.CreateFlag(NamedPipePrefix + format, args);
        }
    }
}
