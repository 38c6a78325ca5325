/*
 * Install and signup states of a user's service.
 */
namespace Sync.Common.Entities.Users
{
  public enum UserServiceStatus
  {
    NotInstalled,
    PendingAdminApproval,
    PendingSignup,
    Installed,
    Uninstalled
  }
}
