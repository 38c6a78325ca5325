/*
 * Keys for sorting permissions shown in the share dialog.
 */
namespace Sync.Common.Entities.Permissions
{
  public enum ShareDialogPermissionSortType
  {
    GranteeDisplayName,
    Level
  }
}
