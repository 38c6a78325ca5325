/*
 * Measures transfer speed for one operation: the constructor starts a performance-counter
 * operation and a stopwatch, and OnBlockTransfered accumulates bytes and, once more than 1 ms has
 * passed since the last sample, sets the counter to bytes per second and restarts the stopwatch.
 * OnOperationCompleted reports the still-unreported part of the expected size as a final block,
 * and Dispose ends the counter operation. A lock serializes sampling across threads.
 */
using System;
using System.Diagnostics;

using Sync.Common.Contracts;
using Sync.Common.Utils.Counters;

namespace Sync.Desktop.Core.Storage.Impl
{
    internal class TransferSpeedTracker : IDisposable
    {
        private readonly IPerformanceCounterTracker<double> transferSpeedTracker;
        private readonly Stopwatch timer = new Stopwatch();
        private readonly long transferSize;
        private readonly object syncRoot = new object();

        private long transferedBytes;
        private long bytesSinceLastSample;

        public TransferSpeedTracker(IOperationPerformanceCounter<double> transferSpeedCounter, long transferSize)
        {
            Guard.NotNull(transferSpeedCounter, "transferSpeedCounter");
            this.transferSize = transferSize;
            this.transferSpeedTracker = transferSpeedCounter.StartOperation();
            this.timer.Start();
        }

        public void OnBlockTransfered(long blockSize)
        {
            Guard.Requires(blockSize >= 0, "blockSize");
            //
            lock (syncRoot)
            {
                bytesSinceLastSample += blockSize;
                // Blocks arriving within 1 ms stay in bytesSinceLastSample and roll into the next
                // sample.
                if (timer.ElapsedMilliseconds > 1)
                {
                    // For example 50,000 bytes over 200 ms gives 250,000 bytes per second.
                    double speed = (bytesSinceLastSample * 1000.0) / timer.ElapsedMilliseconds;
                    transferSpeedTracker.SetValue(speed);
                    timer.Restart();
                    bytesSinceLastSample = 0;
                }

                transferedBytes += blockSize;
            }
        }

        public void OnOperationCompleted()
        {
            lock (syncRoot)
            {
                // If the transferSize was higher than 0 but nobody specified the transfered bytes then calculate performance based on the transfer size
                if (transferedBytes < transferSize)
                {
                    // The nested lock re-enters since Monitor locks are reentrant; with size 1,000
                    // and 600 reported, 400 bytes are added.
                    OnBlockTransfered(transferSize - transferedBytes);
                }
            }
        }

        public void Dispose()
        {
            transferSpeedTracker.Dispose();
            timer.Stop();
        }
    }
}
