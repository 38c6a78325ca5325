/*
 * The StringValue attribute gives Weblink the string "weblink".
 */
using Sync.Common.Utils.Attributes;

namespace Sync.Common.Entities.ExplicitPermissions
{
  public enum ExplicitPermissionType
  {
    [StringValue("weblink")] Weblink
  }
}
