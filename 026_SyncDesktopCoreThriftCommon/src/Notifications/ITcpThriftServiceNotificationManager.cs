namespace Sync.Desktop.Core.Thrift.Common.Notifications
{
    /// <summary>
    /// The notification manager of the Tcp Thrift server.
    /// </summary>
    public interface ITcpThriftServiceNotificationManager : IThriftServiceNotificationManager
    {
    }
}
