/*
 * StringValue attributes give each scan tag its string: skip, tag, tag_and_trash.
 */
using Sync.Common.Utils.Attributes;

namespace Sync.Common.Entities.Organizations
{
  public enum AntivirusScanTag
  {
    [StringValue("skip")] Skip,
    [StringValue("tag")] Tag,
    [StringValue("tag_and_trash")] TagAndTrash
  }
}
