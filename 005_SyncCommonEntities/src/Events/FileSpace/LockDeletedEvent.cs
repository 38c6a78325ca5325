/*
 * Reports that a server file's lock was removed. It hands the path, revision and optional date and
 * user details to the base event and always reports the File entry type.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    /// <summary>
    /// Reports that the lock on a server file was removed.
    /// </summary>
    public class LockDeletedEvent : ServerFileSpaceEvent
    {
        public LockDeletedEvent(ServerPath path, long revision, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
        }

        public override FileSystemEntryType Type
        {
            get { return FileSystemEntryType.File; }
        }
    }
}
