namespace Sync.Desktop.Core.Thrift.Server {
    using Common.Gen;

    /// <summary>
    /// Handles the calls of the Management service that the Thrift server receives.
    /// </summary>
    public interface IManagementServiceHandler : ManagementService.ISync {
    }
}
