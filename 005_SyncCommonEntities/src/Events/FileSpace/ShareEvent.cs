/*
 * Records that a folder at a path and revision was shared with a grantee; Type is always Folder,
 * and the grantee identity is stored without any null check.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class ShareEvent : ServerFileSpaceEvent
    {
        public ShareEvent(ServerPath path, long revision, GuidIdentity granteeIdentity, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            GranteeIdentity = granteeIdentity;
        }

        public GuidIdentity GranteeIdentity { get; private set; }

        public override FileSystemEntryType Type { get { return FileSystemEntryType.Folder; } }
    }
}
