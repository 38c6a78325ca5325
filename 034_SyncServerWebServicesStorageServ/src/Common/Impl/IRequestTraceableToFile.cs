/*
 * Lets a request be handed the trace file manager it writes traces through.
 */
namespace Sync.Server.WebServices.StorageService.Client.Common.Impl
{
    public interface IRequestTraceableToFile
    {
        void ConfigureTrace(IRequestTraceFileManager requestTraceFileManager);
    }
}
