namespace Sync.Desktop.Core.Thrift.Common.Notifications
{
    /// <summary>
    /// The notification manager of the Http Thrift server.
    /// </summary>
    public interface IHttpThriftServiceNotificationManager : IThriftServiceNotificationManager
    {
    }
}
