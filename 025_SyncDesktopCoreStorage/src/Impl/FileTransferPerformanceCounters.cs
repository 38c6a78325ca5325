using Sync.Common.Utils.Collections.Filters;
using Sync.Common.Utils.Counters;
using System;

namespace Sync.Desktop.Core.Storage.Impl
{
  public class FileTransferPerformanceCounters
  {
    private const int AggregationHistorySize = 100;
    private const int SpikesToFilter = 5;
    private readonly static TimeSpan HistoryAverageUpdatePeriod = TimeSpan.FromSeconds(10);

    public FileTransferPerformanceCounters()
    {
      UploadSpeed = new ParallelOperationPerformanceCounter<double>();
      DownloadSpeed = new ParallelOperationPerformanceCounter<double>();

      DownloadSpeedHistory = GetBatchedAndFilteredHistoryCounter(DownloadSpeed);
      UploadSpeedHistory = GetBatchedAndFilteredHistoryCounter(UploadSpeed);

      ServerRequestOverhead = new ParallelOperationPerformanceCounter<TimeSpan>();
      ServerRequestOverheadHistory = GetBatchedAndFilteredHistoryCounter(ServerRequestOverhead);

      FirstPartUploadTime = new Counter<TimeSpan>();
      FirstPartUploadTimeHistory = GetBatchedAndFilteredHistoryCounter(FirstPartUploadTime);
    }


    /// <summary>
    ///   Gets the upload speed.
    /// </summary>
    /// <value>The upload speed.</value>
    public IOperationPerformanceCounter<double> UploadSpeed { get; private set; }

    /// <summary>
    ///   Gets the download speed.
    /// </summary>
    /// <value>The download speed.</value>
    public IOperationPerformanceCounter<double> DownloadSpeed { get; private set; }

    /// <summary>
    ///   Gets the server request overhead.
    /// </summary>
    /// <value>The server request overhead.</value>
    public IOperationPerformanceCounter<TimeSpan> ServerRequestOverhead { get; private set; }

    public Counter<TimeSpan> FirstPartUploadTime { get; private set; }

    /// <summary>
    ///   Gets the download speed history countter.
    /// </summary>
    /// <value>The download speed history countter.</value>
    public IAggregateCounter<double> DownloadSpeedHistory { get; private set; }

    /// <summary>
    ///   Gets the upload speed history counter.
    /// </summary>
    /// <value>The upload speed history counter.</value>
    public IAggregateCounter<double> UploadSpeedHistory { get; private set; }

    /// <summary>
    ///   Gets the server request overhead history counter.
    /// </summary>
    /// <value>The server request overhead history counter.</value>
    public IAggregateCounter<TimeSpan> ServerRequestOverheadHistory { get; private set; }

    public IAggregateCounter<TimeSpan> FirstPartUploadTimeHistory { get; private set; }

    private static IAggregateCounter<T> GetBatchedAndFilteredHistoryCounter<T>(ICounter<T> source)
    {
      return new FixedBatchTimeAggregateCounter<T>(new HistoryAggregateCounter<T>(source, AggregationHistorySize, new SpikeCollectionFilter<T>(SpikesToFilter)), HistoryAverageUpdatePeriod);
    }
  }
}
