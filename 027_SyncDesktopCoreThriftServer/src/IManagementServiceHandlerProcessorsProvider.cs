namespace Sync.Desktop.Core.Thrift.Server {
    /// <summary>
    /// Provides the services that the Management service handler forwards its calls to.
    /// </summary>
    public interface IManagementServiceHandlerProcessorsProvider : IThriftServiceHandlerProcessorsProvider {
    }
}
