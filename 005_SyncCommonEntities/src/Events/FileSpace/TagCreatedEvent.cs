/*
 * Records a tag name created on a folder path, extending the base event's equality and hashing
 * with that name.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class TagCreatedEvent : ServerFileSpaceEvent
    {
        public TagCreatedEvent(ServerPath path, long revision, string name, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            Name = name;
        }

        public override FileSystemEntryType Type { get { return FileSystemEntryType.Folder; } }

        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as TagCreatedEvent;
            // A null or non-TagCreatedEvent obj gives false; names compare by value.
            return other != null && base.Equals(obj) && Name == other.Name;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null name adds 0, so a base hash of 5 with no name gives 155; unchecked lets
                // overflow wrap.
                return base.GetHashCode() * 31 + (Name != null ? Name.GetHashCode() : 0);
            }
        }
    }
}
