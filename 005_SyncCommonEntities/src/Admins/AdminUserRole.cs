/*
 * Lists the administrative areas an admin user role can cover.
 */
namespace Sync.Common.Entities.Admins
{
  public enum AdminUserRole
  {
    FileManagement,
    Wipe,
    Lock,
    AuditLog,
    Organization,
    OrganizationManagement,
    ClientManagement
  }
}
