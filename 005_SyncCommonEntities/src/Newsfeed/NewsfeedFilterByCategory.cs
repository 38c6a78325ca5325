/*
 * Categories by which newsfeed entries can be filtered.
 */
namespace Sync.Common.Entities.Newsfeed
{
  public enum NewsfeedFilterByCategory
  {
    Add,
    Update,
    Share,
    Delete,
    Restore,
    Lock,
    Comment
  }
}
