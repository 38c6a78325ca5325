/*
 * A server event recording that a comment, identified only by its ID, was removed from the file at
 * a path and revision. The event always reports the File entry type. Equality requires the same
 * runtime type, base equality and the same ID, and the hash mixes the base hash with the ID's
 * hash.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class CommentDeletedEvent : ServerFileSpaceEvent
    {
        public CommentDeletedEvent(ServerPath path, long revision, string commentID)
            : base(path, revision)
        {
            // Null and empty IDs are rejected, so CommentID is never null after construction, and
            // the null branches in hashing are never taken.
            Guard.NotNullOrEmpty(commentID, "commentID");
            this.CommentID = commentID;
        }

        public override FileSystemEntryType Type
        {
            get { return FileSystemEntryType.File; }
        }

        public string CommentID { get; private set; }

        public static bool operator ==(CommentDeletedEvent left, CommentDeletedEvent right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(CommentDeletedEvent left, CommentDeletedEvent right)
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

            // An exact type match is required, so an instance of a subclass never equals an
            // instance of this class, even with identical fields.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((CommentDeletedEvent)obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (base * 397) ^ idHash.
            return base.GetHashCode() * 397 ^ (this.CommentID != null ? this.CommentID.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return string.Format("{0}, CommentID: {1}", base.ToString(), this.CommentID);
        }

        protected bool Equals(CommentDeletedEvent other)
        {
            // string.Equals is ordinal and case-sensitive, so IDs differing only in case are
            // distinct.
            return base.Equals(other) && string.Equals(this.CommentID, other.CommentID);
        }
    }
}
