/*
 * Holds a share invitation as immutable values: the target path, the granting identity, the
 * permission level, whether the grantee was notified, a date and a revision number. Only the
 * constructor sets the values, and ToString writes them all on one line.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;

namespace Sync.Desktop.Core.Items.Impl.Entities
{
    /// <summary>An invitation of the current user to a folder shared by another user.</summary>
    public class ShareInvitation
    {
        public ShareInvitation(ServerPath targetPath, GuidIdentity grantorIdentity, PermissionLevel permissionLevel, bool isGranteeNotified, DateTime date, long revision)
        {
            TargetPath = targetPath;
            GrantorIdentity = grantorIdentity;
            PermissionLevel = permissionLevel;
            IsGranteeNotified = isGranteeNotified;
            Date = date;
            Revision = revision;
        }

        public ServerPath TargetPath { get; private set; }

        public GuidIdentity GrantorIdentity { get; private set; }

        public PermissionLevel PermissionLevel { get; private set; }

        public bool IsGranteeNotified { get; private set; }

        public DateTime Date { get; private set; }

        public long Revision { get; private set; }

        public override string ToString()
        {
            // The {4:O} format prints the date in round-trip form, which keeps its DateTimeKind
            // marker.
            return string.Format("TargetPath: '{0}', GrantorIdentity: {1}, PermissionLevel: {2}, IsGranteeNotified: {3}, Date: {4:O}, Revision: {5}",
                TargetPath, GrantorIdentity, PermissionLevel, IsGranteeNotified, Date, Revision);
        }
    }
}
