/*
 * A server event for a folder that was created, deleted, restored or updated. Its date and acting
 * user are optional and are forwarded to the base event. Equality needs the exact runtime type,
 * base equality and the same Action, and the hash is the base hash times 397 XORed with the
 * action's hash.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Utils.Extensions;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class FolderEvent : ServerFileSpaceEvent
    {
        /// <summary>
        /// Omitted optional arguments reach the base constructor as null.
        /// </summary>
        public FolderEvent(ServerPath path, long revision, ServerEventAction action, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
            : base(path, revision, date, userIdentity, userDisplayName)
        {
            // IsOneOf tests the action against the listed values. Unlike FileEvent, Deleted is
            // accepted here, so a folder deletion is represented by this class.
            Guard.Requires(action.IsOneOf(ServerEventAction.Created, ServerEventAction.Deleted, ServerEventAction.Restored, ServerEventAction.Updated), "action", string.Format("value '{0}' not in range [Created, Deleted, Restored, Updated]", action));

            this.Action = action;
        }

        public override FileSystemEntryType Type
        {
            // Always reports Folder, whatever path it was built with.
            get { return FileSystemEntryType.Folder; }
        }

        public ServerEventAction Action { get; private set; }

        public static bool operator ==(FolderEvent left, FolderEvent right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(FolderEvent left, FolderEvent right)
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

            return this.Equals((FolderEvent)obj);
        }

        public override int GetHashCode()
        {
            // Only Action is added to the base hash, since it is the only field this class adds.
            return base.GetHashCode() * 397 ^ this.Action.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}, Action: {1}", base.ToString(), this.Action);
        }

        protected bool Equals(FolderEvent other)
        {
            // Action is compared by enum value after the base fields.
            return base.Equals(other) && this.Action.Equals(other.Action);
        }
    }
}
