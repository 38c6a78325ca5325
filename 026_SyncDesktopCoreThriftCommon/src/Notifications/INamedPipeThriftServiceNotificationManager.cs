namespace Sync.Desktop.Core.Thrift.Common.Notifications
{
    /// <summary>
    /// The notification manager of the NamedPipe Thrift server.
    /// </summary>
    public interface INamedPipeThriftServiceNotificationManager : IThriftServiceNotificationManager
    {
    }
}
