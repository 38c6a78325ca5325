using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class TagDeletedEvent : ServerFileSpaceEvent
    {
        public TagDeletedEvent(ServerPath path, long revision, string name, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            Name = name;
        }

        public override FileSystemEntryType Type { get { return FileSystemEntryType.Folder; } }

        public string Name { get; private set; }
    }
}
