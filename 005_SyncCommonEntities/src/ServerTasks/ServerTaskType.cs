/*
 * Kinds of server task: restoring a file or trashing one.
 */
namespace Sync.Common.Entities.ServerTasks
{
  public enum ServerTaskType
  {
    RestoreFile,
    TrashFile
  }
}
