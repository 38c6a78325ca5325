namespace Sync.Desktop.Core.Thrift.Server {
    using Common.Gen;

    /// <summary>
    /// Handles the calls of the Sync service that the Thrift server receives.
    /// </summary>
    public interface ISyncServiceHandler : SyncService.ISync {
    }
}
