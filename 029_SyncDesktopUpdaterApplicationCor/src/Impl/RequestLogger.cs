/*
 * Adapts an NLog logger to the service clients' request-logging interface, writing every message
 * at Info level.
 */
using Sync.Common.ServiceClients.Common.Logging;
using NLog;

namespace Sync.Desktop.Updater.Application.Core.Impl
{
  public class RequestLogger : IRequestLogger
  {
    private readonly Logger logger;

    public RequestLogger (Logger logger)
    {
      this.logger = logger;
    }

    public void Log (string message)
    {
      logger.Info (message);
    }
  }                             
} 
