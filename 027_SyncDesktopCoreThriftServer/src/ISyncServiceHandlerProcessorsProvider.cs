namespace Sync.Desktop.Core.Thrift.Server {
    /// <summary>
    /// Provides the services that the Sync service handler forwards its calls to.
    /// </summary>
    public interface ISyncServiceHandlerProcessorsProvider : IThriftServiceHandlerProcessorsProvider {
    }
}
