/*
 * Local item tasks carry an indexing request and state when their activity counts as complete.
 */
using NLog;
using NLog.Fluent;
using Sync.Desktop.Core.Common.Repository.Impl;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
  public enum ActivityCompletionTime
  {
    AfterIndexing = 0,
    Immediate = 1,
    /// <summary>
    /// Alias that shares value 0 with AfterIndexing, so the two compare equal.
    /// </summary>
    OnIndexingResult = AfterIndexing,
  }

  public interface ILocalItemTask : IItemTask
  {
    ActivityCompletionTime ActivityCompletionTime { get; }
    Sync.Desktop.Core.Items.Indexing.LocalIndexingRequest IndexingRequest { get; }
  }
}
