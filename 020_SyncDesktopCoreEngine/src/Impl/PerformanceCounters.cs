/*
 * Holds live upload speed, download speed and first-part upload time counters, each paired with a
 * history counter built over it. Every history counter keeps up to the last 100 values of its
 * source, runs them through a spike filter set with SpikesToFilter, and is wrapped so its
 * aggregate is published in fixed 10-second batches.
 */
using System;
using Sync.Common.Utils.Collections.Filters;
using Sync.Common.Utils.Counters;

namespace Sync.Desktop.Core.Engine.Impl
{
    public class PerformanceCounters
    {
        static readonly TimeSpan HistoryAverageUpdatePeriod = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Number of source samples each history counter retains.
        /// </summary>
        private const int AggregationHistorySize = 100;
        private const int SpikesToFilter = 5;

        public PerformanceCounters()
        {
            UploadSpeed = new ParallelOperationPerformanceCounter<double>();
            DownloadSpeed = new ParallelOperationPerformanceCounter<double>();

            DownloadSpeedHistory = GetBatchedAndFilteredHistoryCounter(DownloadSpeed);
            UploadSpeedHistory = GetBatchedAndFilteredHistoryCounter(UploadSpeed);            

            FirstPartUploadTime = new Counter<TimeSpan>();
            FirstPartUploadTimeHistory = GetBatchedAndFilteredHistoryCounter(FirstPartUploadTime);
        }

        public IOperationPerformanceCounter<double> UploadSpeed { get; private set; }
        public IOperationPerformanceCounter<double> DownloadSpeed { get; private set; }
        public Counter<TimeSpan> FirstPartUploadTime { get; private set; }
        public IAggregateCounter<double> DownloadSpeedHistory { get; private set; }
        public IAggregateCounter<double> UploadSpeedHistory { get; private set; }
        public IAggregateCounter<TimeSpan> FirstPartUploadTimeHistory { get; private set; }

        /// <summary>
        /// Order matters: the history counter filters the raw samples, and the outer counter
        /// batches that filtered aggregate by time.
        /// </summary>
        static IAggregateCounter<T> GetBatchedAndFilteredHistoryCounter<T>(ICounter<T> source)
        {
            return new FixedBatchTimeAggregateCounter<T>(
                new HistoryAggregateCounter<T>(source, AggregationHistorySize, new SpikeCollectionFilter<T>(SpikesToFilter)),
                HistoryAverageUpdatePeriod);
        }
    }
}
