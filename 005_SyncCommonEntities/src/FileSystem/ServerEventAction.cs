/*
 * Actions a server event can report on a file system entry.
 */
namespace Sync.Common.Entities.FileSystem
{
  public enum ServerEventAction
  {
    Created,
    Deleted,
    Updated,
    Restored,
    Moved,
    Expired,
    UpdateTrees
  }
}
