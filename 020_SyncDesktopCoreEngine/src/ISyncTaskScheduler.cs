/*
 * Runs sync tasks in limited slots, counted in total or per item state. Each added task carries a
 * completion callback, and all tasks can be cancelled or stopped together.
 */
using System;
using System.Collections.Generic;
using Sync.Desktop.Core.Engine.Impl.Tasks;
using Sync.Desktop.Core.Items.StateMachine;

namespace Sync.Desktop.Core.Engine
{
  public interface ISyncTaskScheduler
  {
    int GetTotalTaskSlotCount();
    int GetTotalTaskSlotCount(ItemState itemState);

    int GetFreeTaskSlotCount();
    int GetFreeTaskSlotCount(ItemState itemState);

    void AddTask(ISyncTask task, Action<ISyncTask> onTaskCompleted);

    IEnumerable<ISyncTask> GetScheduledTasks();

    void CancelAllTasks();
    void StopAllTasks();
  }
}
