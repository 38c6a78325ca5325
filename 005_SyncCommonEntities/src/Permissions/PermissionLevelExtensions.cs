/*
 * Permission checks test membership in a fixed list of levels rather than any ordering, so a new
 * PermissionLevel member passes neither check until it is listed here.
 */
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.Permissions
{
    public static class PermissionLevelExtensions
    {
        public static bool IsModifyOrHigher(this PermissionLevel level)
        {
            return level.IsOneOf(PermissionLevel.Modify, PermissionLevel.FullControl, PermissionLevel.Owner);
        }

        public static bool IsFullControlOrOwner(this PermissionLevel level)
        {
            return level.IsOneOf(PermissionLevel.FullControl, PermissionLevel.Owner);
        }
    }
}
