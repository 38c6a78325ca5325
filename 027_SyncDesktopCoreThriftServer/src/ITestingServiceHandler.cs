namespace Sync.Desktop.Core.Thrift.Server {
    using Common.Gen;

    /// <summary>
    /// Handles the calls of the Testing service that the Thrift server receives.
    /// </summary>
    public interface ITestingServiceHandler : TestingService.ISync {
    }
}
