/*
 * Sync tasks are cancelable tasks tied to an item state, and item tasks also carry their item's
 * ID.
 */
using System;
using Sync.Desktop.Core.Common.Tasks;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine.Impl.Tasks
{
  public interface IItemTask : ISyncTask
  {
    Guid ItemID { get; }
  }
  

  public interface ISyncTask : ITask, ICancelable
  {
    ItemState ItemState { get; }
  }
}
