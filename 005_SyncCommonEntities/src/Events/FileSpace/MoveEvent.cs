/*
 * A server event for an entry moved from OldPath to the event's path. The caller chooses whether
 * the entry is a file or a folder, and a date is required. Equality needs the same runtime type,
 * base equality and an equal OldPath, and the hash mixes the base hash with OldPath's hash.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class MoveEvent : ServerFileSpaceEvent
    {
        /// <summary>
        /// The date is required here, while other events leave it optional; it is passed to the
        /// base constructor as is.
        /// </summary>
        public MoveEvent(FileSystemEntryType entryType, ServerPath path, ServerPath oldPath, long revision, DateTime date)
            : base(path, revision, date)
        {
            // OldPath is never null after construction, so the null branch in GetHashCode never
            // takes its zero value.
            Guard.NotNull(oldPath, "oldPath");
            this.OldPath = oldPath;
            // Stored in a private field rather than fixed per class, because one move event type
            // serves both files and folders.
            this.entryType = entryType;
        }

        public override FileSystemEntryType Type
        {
            get { return this.entryType; }
        }

        public ServerPath OldPath { get; private set; }

        public static bool operator ==(MoveEvent left, MoveEvent right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(MoveEvent left, MoveEvent right)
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

            return this.Equals((MoveEvent)obj);
        }

        public override int GetHashCode()
        {
            // Evaluated as (base * 397) ^ oldPathHash.
            return base.GetHashCode() * 397 ^ (this.OldPath != null ? this.OldPath.GetHashCode() : 0);
        }

        public override string ToString()
        {
            return string.Format("{0}, OldPath: {1}", base.ToString(), this.OldPath);
        }

        protected bool Equals(MoveEvent other)
        {
            // OldPath is compared through ServerPath's own Equals.
            return base.Equals(other) && object.Equals(this.OldPath, other.OldPath);
        }

        private readonly FileSystemEntryType entryType;
    }
}
