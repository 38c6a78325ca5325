/*
 * Lifecycle states of a server task, from pending to completed or failed.
 */
namespace Sync.Common.Entities.ServerTasks
{
  public enum ServerTaskStatus
  {
    Pending,
    Running,
    Canceling,
    Canceled,
    Completed,
    Failed
  }
}
