/*
 * Base for all file space events: it requires a server path, stores the path, revision, optional
 * date and acting user, and supplies the equality, hashing and text that subclasses extend by
 * calling the base members first and then appending their own fields. The abstract Type lets each
 * subclass state whether the entry is a file or a folder. Equality rejects objects of another
 * runtime type, then compares Path, Revision, UserIdentity and UserDisplayName. Date is stored but
 * left out of equality, hashing and ToString.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public abstract class ServerFileSpaceEvent : IServerEvent
    {
        protected ServerFileSpaceEvent(ServerPath path, long revision, DateTime? date = null, GuidIdentity userIdentity = null, string userDisplayName = null)
        {
            // Path is the one required argument; revision, date and user details are taken as
            // given, with no range check on revision.
            Guard.NotNull(path, "path");

            Path = path;
            Revision = revision;
            UserIdentity = userIdentity;
            UserDisplayName = userDisplayName;
            Date = date;
        }


        // Public properties.

        public abstract FileSystemEntryType Type { get; }
        
        public ServerPath Path
        {
            get; private set;
        }

        public long Revision
        {
            get; private set;
        }

        public GuidIdentity UserIdentity
        {
            get; private set;
        }

        public string UserDisplayName
        {
            get; private set;
        }

        public DateTime? Date
        {
            get; private set;
        }


        // Operators.

        public static bool operator ==(ServerFileSpaceEvent left, ServerFileSpaceEvent right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(ServerFileSpaceEvent left, ServerFileSpaceEvent right)
        {
            return !Object.Equals(left, right);
        }

        public override Boolean Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ServerFileSpaceEvent)obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                // Path seeds the hash, then revision and the user fields follow; long.GetHashCode
                // folds the high and low 32 bits together, so a revision of 5 contributes 5.
                int hashCode = (Path != null ? Path.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Revision.GetHashCode();
                hashCode = (hashCode * 397) ^ (UserIdentity != null ? UserIdentity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (UserDisplayName != null ? UserDisplayName.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override string ToString()
        {
            // GetType().Name puts the concrete subclass name first, and Type is the subclass
            // override, so one method describes every event kind.
            return string.Format("{0}. Path: {1}, ItemType: {2}, Revision: {3}, UserIdentity: {4}, UserDisplayName: {5}",
                GetType().Name, Path, Type, Revision, UserIdentity, UserDisplayName);
        }


        // Methods.

        protected bool Equals(ServerFileSpaceEvent other)
        {
            return Object.Equals(Path, other.Path) && Revision == other.Revision && Object.Equals(UserIdentity, other.UserIdentity) && string.Equals(UserDisplayName, other.UserDisplayName);
        }
    }
}
