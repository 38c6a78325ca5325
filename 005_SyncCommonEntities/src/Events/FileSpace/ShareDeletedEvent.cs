/*
 * A server event recording that a share on the target path was removed for a grantee by a user at
 * a revision. Unlike the other events, equality and hashing do not call the base implementation;
 * they compare the path, the acting user, the grantee and the revision directly. Only objects of
 * the exact runtime type are compared.
 */
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class ShareDeletedEvent : ShareEvent
    {
        /// <summary>
        /// The named argument skips the base class's date parameter, so no date is given for this
        /// event and it takes part in neither equality nor hashing.
        /// </summary>
        public ShareDeletedEvent(ServerPath targetPath, GuidIdentity granteeIdentity, GuidIdentity userIdentity, long revision)
            : base(targetPath, revision, granteeIdentity, userIdentity: userIdentity)
        {
        }

        public static bool operator ==(ShareDeletedEvent left, ShareDeletedEvent right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(ShareDeletedEvent left, ShareDeletedEvent right)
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

            return this.Equals((ShareDeletedEvent)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiplication by 397 wrap around instead of throwing
            // when the build checks arithmetic overflow.
            unchecked
            {
                // A null path hashes as 0, so a null is hashed consistently with the object.Equals
                // comparison below.
                var hashCode = this.Path != null ? this.Path.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (this.UserIdentity != null ? this.UserIdentity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (this.GranteeIdentity != null ? this.GranteeIdentity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.Revision.GetHashCode();

                return hashCode;
            }
        }

        public override string ToString()
        {
            // The path is labelled TargetPath to match the constructor parameter.
            return string.Format(
                "TargetPath: {0}, UserIdentity: {1}, GranteeIdentity: {2}, Revision: {3}",
                this.Path,
                this.UserIdentity,
                this.GranteeIdentity,
                this.Revision);
        }

        protected bool Equals(ShareDeletedEvent other)
        {
            // The static object.Equals is used, so null identities or paths on both sides count as
            // equal and each non-null one uses its own Equals.
            return Equals(this.Path, other.Path) && Equals(this.UserIdentity, other.UserIdentity)
                && Equals(this.GranteeIdentity, other.GranteeIdentity) && Revision == other.Revision;
        }
    }
}
