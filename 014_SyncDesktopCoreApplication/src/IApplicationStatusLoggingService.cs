/*
 * Takes an ISyncEngineApplicationService through its single Initialize method.
 */
namespace Sync.Desktop.Core.Application
{
    public interface IApplicationStatusLoggingService
    {
        void Initialize(ISyncEngineApplicationService applicationService);
    }
}
