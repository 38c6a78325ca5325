/*
 * Uses the base manager's flag names and behavior unchanged.
 */
namespace Sync.Desktop.Core.Thrift.Common.Notifications.Impl
{
    public class TcpThriftServiceNotificationManager : ThriftServiceNotificationManagerBase, ITcpThriftServiceNotificationManager
    {
    }
}
