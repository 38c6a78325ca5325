using NLog;
using NLog.Fluent;
using Sync.Desktop.Core.Common.Repository.Impl;
using Sync.Desktop.Core.Engine.Impl.Tasks.Local.Impl.Base;

namespace Sync.Desktop.Core.Engine.Impl.Tasks.Local
{
  public enum ActivityCompletionTime
  {
    AfterIndexing = 0,
    Immediate = 1,
  }

  public interface ILocalItemTask : IItemTask
  {
    ActivityCompletionTime ActivityCompletionTime { get; }
    Sync.Desktop.Core.Items.Indexing.LocalIndexingRequest IndexingRequest { get; }
  }
}
