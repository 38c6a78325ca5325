/*
 * Logger configurator that passes the injected time service to NLogTimeLogger when Configure is
 * called. Until Configure runs, the ApplicationTime renderer writes nothing.
 */
using Sync.Common.Utils.Logging;
using NLog.Config;
using NLog.Targets;
using Sync.Desktop.Core.Common.Time;


namespace Sync.Desktop.Core.Common.Time.Logging
{
    public class NLogTimeLoggerConfigurator : ILoggerConfigurator
    {
        private readonly ITimeService timeService;

        public NLogTimeLoggerConfigurator(ITimeService timeService)
        {
            this.timeService = timeService;
        }

        #region ILoggerConfigurator implementation
        public void Configure()
        {
            // Replaces the static service, so the last configurator to run decides what every
            // renderer shows.
            NLogTimeLogger.Initialize(timeService);
        }
        #endregion
    }
}
