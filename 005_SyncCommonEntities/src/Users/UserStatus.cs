/*
 * Account states of a user, from pending to deleted.
 */
namespace Sync.Common.Entities.Users
{
  public enum UserStatus
  {
    Pending,
    Enabled,
    Disabled,
    Deleted
  }
}
