/*
 * Forwards each service request message to NLog at Trace level, so messages appear only when Trace
 * logging is enabled for this class's logger.
 */
using NLog;
using Sync.Common.ServiceClients.Common.Logging;

namespace Sync.Desktop.Core.Application.Impl
{
    public class RequestLogger : IRequestLogger
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public void Log(string message)
        {
            Logger.Trace(message);
        }
    }
}
