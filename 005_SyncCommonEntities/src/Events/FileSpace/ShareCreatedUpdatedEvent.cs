/*
 * A server event recording that a share on the target path was created or changed. It carries the
 * granted permission level, the grantee, whether the grantee was notified, the acting user, a date
 * and a revision. Equality and hashing are written out field by field over all seven values
 * without calling the base class, and they require the same runtime type. Two events built with
 * the same arguments therefore compare equal and hash alike.
 */
using System;

using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;
using Sync.Common.Entities.Permissions;

namespace Sync.Common.Entities.Events.FileSpace
{
    public class ShareCreatedUpdatedEvent : ShareEvent
    {
        /// <summary>
        /// No guards are applied here; nulls and other values go to the base ShareEvent unchecked
        /// by this class.
        /// </summary>
        public ShareCreatedUpdatedEvent(ServerPath targetPath, PermissionLevel permissionLevel, GuidIdentity granteeIdentity, bool isGranteeNotified, GuidIdentity userIdentity, DateTime date, long revision)
            : base(targetPath, revision, granteeIdentity, date, userIdentity)
        {
            this.PermissionLevel = permissionLevel;
            this.IsGranteeNotified = isGranteeNotified;
        }

        /// <summary>
        /// Kept as given; it is compared by enum value and hashed through its integer value.
        /// </summary>
        public PermissionLevel PermissionLevel { get; private set; }

        /// <summary>
        /// Part of equality, so the same grant with and without notification gives two different
        /// events.
        /// </summary>
        public bool IsGranteeNotified { get; private set; }

        public static bool operator ==(ShareCreatedUpdatedEvent left, ShareCreatedUpdatedEvent right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(ShareCreatedUpdatedEvent left, ShareCreatedUpdatedEvent right)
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

            return this.Equals((ShareCreatedUpdatedEvent)obj);
        }

        public override int GetHashCode()
        {
            // unchecked makes the seven chained multiplications wrap on overflow rather than throw
            // under a checked build.
            unchecked
            {
                var hashCode = this.Path != null ? this.Path.GetHashCode() : 0;
                // The enum is cast to int so its numeric value feeds the hash directly.
                hashCode = (hashCode * 397) ^ (int)this.PermissionLevel;
                hashCode = (hashCode * 397) ^ (this.GranteeIdentity != null ? this.GranteeIdentity.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ this.IsGranteeNotified.GetHashCode();
                hashCode = (hashCode * 397) ^ (this.UserIdentity != null ? this.UserIdentity.GetHashCode() : 0);
                // Date is part of the hash and of equality, so two otherwise identical grants
                // reported at different times are different events.
                hashCode = (hashCode * 397) ^ this.Date.GetHashCode();
                hashCode = (hashCode * 397) ^ this.Revision.GetHashCode();

                return hashCode;
            }
        }

        public override string ToString()
        {
            // Lists every field that takes part in equality, in the same order as the hash.
            return string.Format(
                "TargetPath: {0}, PermissionLevel: {1}, GranteeIdentity: {2}, IsGranteeNotified: {3}, UserIdentity: {4}, Date: {5}, Revision: {6}",
                this.Path,
                this.PermissionLevel,
                this.GranteeIdentity,
                this.IsGranteeNotified,
                this.UserIdentity,
                this.Date,
                this.Revision);
        }

        protected bool Equals(ShareCreatedUpdatedEvent other)
        {
            // Paths and identities use static object.Equals, which accepts nulls on either side.
            // Date, the notification flag and the revision use value comparison, and the
            // permission level uses ==.
            return Equals(this.Path, other.Path) && this.PermissionLevel == other.PermissionLevel && Equals(this.GranteeIdentity, other.GranteeIdentity) && this.IsGranteeNotified.Equals(other.IsGranteeNotified) && Equals(this.UserIdentity, other.UserIdentity) && this.Date.Equals(other.Date) && this.Revision == other.Revision;
        }
    }
}
