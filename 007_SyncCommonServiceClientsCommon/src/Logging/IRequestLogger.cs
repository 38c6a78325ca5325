/*
 * Sink for request log messages, taking one string per call.
 */
namespace Sync.Common.ServiceClients.Common.Logging
{
    public interface IRequestLogger
    {
        void Log(string message);
    }
}
