using System;
using System.Diagnostics;
using NLog;

namespace Sync.Common.Utils
{
    /// <summary>
    /// Measures an operation from construction to Dispose and logs a warning when it took longer than the threshold.
    /// </summary>
    public sealed class TimeMeasurementThreshold : IDisposable
    {
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private readonly TimeSpan threshold;
        private readonly string operationName;
        private readonly ILogger logger;

        public TimeMeasurementThreshold(TimeSpan threshold, string operationName, ILogger logger)
        {
            this.threshold = threshold;
            this.operationName = operationName;
            this.logger = logger;
        }

        public void Dispose()
        {
            this.stopwatch.Stop();
            if (this.stopwatch.Elapsed > this.threshold)
            {
                this.logger.Warn("Operation '{0}' took {1} (threshold {2}).", this.operationName, this.stopwatch.Elapsed, this.threshold);
            }
        }
    }
}
