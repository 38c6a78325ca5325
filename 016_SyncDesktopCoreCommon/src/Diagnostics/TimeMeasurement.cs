/*
 * Times an action with a Stopwatch that starts in the constructor and stops in Dispose, then
 * reports elapsed milliseconds and throughput through the base class's Write. Restart zeroes the
 * clock partway through an action; after Dispose, the elapsed values stay fixed.
 */
using System;
using System.Diagnostics;

namespace Sync.Desktop.Core.Common.Diagnostics
{
    public class TimeMeasurement : ActionMeasurement
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        public TimeMeasurement() : this("TimeMeasurement")
        {
        }

        public TimeMeasurement(string name, bool enableMessages = false, long processedItems = 0)
            : base(name, enableMessages, processedItems)
        {
            stopwatch.Start();
        }

        public TimeSpan Elapsed
        {
            // Built from whole milliseconds, so any sub-millisecond part is dropped.
            get { return TimeSpan.FromMilliseconds(stopwatch.ElapsedMilliseconds); }
        }

        public long ElapsedMilliseconds
        {
            get { return stopwatch.ElapsedMilliseconds; }
        }

        public double ItemsPerSecond
        {
            get
            {
                var elapsed = ElapsedMilliseconds;
                if (elapsed == 0)
                {
                    return -1;
                }

                // For example, 500 items in 250 ms gives 500 * 1000 / 250 = 2000 per second; the
                // -1 above avoids dividing by zero.
                return (ProcessedItems*1000d)/elapsed;
            }
        }

        public void Restart()
        {
            stopwatch.Restart();
        }

        public override void Dispose()
        {
            // Stopped before base.Dispose, so the logged time excludes WriteStatus itself.
            stopwatch.Stop();
            base.Dispose();
        }

        public override void WriteStatus()
        {
            var message = string.Format("{0}: {1:N0} ms.", Name, ElapsedMilliseconds);

            if (ProcessedItems > 0 && ElapsedMilliseconds > 0)
            {
                message += string.Format(" Speed: {0:N2} per sec", ItemsPerSecond);
            }

            Write(message);
        }
    }
}
