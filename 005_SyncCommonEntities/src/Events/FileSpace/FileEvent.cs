/*
 * A server event for a file that was created, updated or restored, carrying the server's file
 * info. The date and the acting user's identity and display name are optional and are passed on to
 * the base event. Equality combines base equality with Action and FileInfo, restricted to the
 * exact runtime type, and the hash chains the three values with the multiplier 397.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class FileEvent : ServerFileSpaceEvent
    {
        public FileEvent(ServerPath path, long revision, ServerEventAction action, ServerFileInfo fileInfo, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            // Only these three actions are accepted, so a file deletion cannot be built as a
            // FileEvent; any other value fails the guard with its name in the message.
            Guard.Requires(action == ServerEventAction.Created ||
                action == ServerEventAction.Updated ||
                action == ServerEventAction.Restored, "action", string.Format("value '{0}' not in range [Created, Updated, Restored]", action));
            // FileInfo is never null after construction, so the null check in GetHashCode never
            // takes its zero branch.
            Guard.NotNull(fileInfo, "fileInfo");

            this.Action = action;
            this.FileInfo = fileInfo;
        }

        public override FileSystemEntryType Type
        {
            get { return FileSystemEntryType.File; }
        }

        public ServerEventAction Action { get; private set; }

        public ServerFileInfo FileInfo { get; private set; }

        public static bool operator ==(FileEvent left, FileEvent right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(FileEvent left, FileEvent right)
        {
            return !object.Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((FileEvent)obj);
        }

        public override int GetHashCode()
        {
            // Evaluated as ((base * 397) ^ actionHash) * 397 ^ fileInfoHash, so each part is
            // weighted differently and swapping values changes the hash.
            return (base.GetHashCode() * 397 ^ this.Action.GetHashCode()) * 397 ^ (this.FileInfo != null ? this.FileInfo.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return string.Format("{0}, Action: {1}, FileInfo: {2}", base.ToString(), this.Action, this.FileInfo);
        }

        protected bool Equals(FileEvent other)
        {
            // FileInfo is compared with its own Equals through object.Equals, and Action by enum
            // value.
            return base.Equals(other) && this.Action.Equals(other.Action) && object.Equals(this.FileInfo, other.FileInfo);
        }
    }
}
