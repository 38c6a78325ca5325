/*
 * A server event that carries a whole Comment object attached to the file at a path and revision.
 * The event always reports the File entry type. Equality and hashing defer to the Comment's own
 * Equals and GetHashCode on top of the base event's, and only objects of exactly the same runtime
 * type compare.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class CommentEvent : ServerFileSpaceEvent
    {
        public CommentEvent(ServerPath path, long revision, Comment comment)
            : base(path, revision)
        {
            // A null comment is rejected, so Comment is never null after construction.
            Guard.NotNull(comment, "comment");
            this.Comment = comment;
        }

        public override FileSystemEntryType Type
        {
            get { return FileSystemEntryType.File; }
        }

        public Comment Comment { get; private set; }

        public static bool operator ==(CommentEvent left, CommentEvent right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(CommentEvent left, CommentEvent right)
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

            return this.Equals((CommentEvent)obj);
        }

        public override int GetHashCode()
        {
            // Computed as (base * 397) ^ commentHash. It agrees with Equals only as far as
            // Comment's own GetHashCode agrees with its Equals.
            return base.GetHashCode() * 397 ^ (this.Comment != null ? this.Comment.GetHashCode() : 0);
        }

        public override string ToString()
        {
            // The comment is formatted through its own ToString.
            return string.Format("{0}, CommentInfo: {1}", base.ToString(), this.Comment);
        }

        protected bool Equals(CommentEvent other)
        {
            // object.Equals calls Comment.Equals, so two comment events with distinct but equal
            // Comment instances compare equal.
            return base.Equals(other) && object.Equals(this.Comment, other.Comment);
        }
    }
}
