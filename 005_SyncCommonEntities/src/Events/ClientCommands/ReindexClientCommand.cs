/*
 * Command asking a client to reindex, tied to an optional user identity. It adds UserIdentity to
 * the base equality and hashing, carries no revision, and prints through the base ToString as just
 * its command type.
 */
using System;
using Sync.Common.Entities.Identities;

namespace Sync.Common.Entities.Events.ClientCommands
{
    public class ReindexClientCommand : ClientCommand
    {
        public ReindexClientCommand(GuidIdentity userIdentity)
        {
            // Not guarded, so null is allowed, and two commands with null identities compare
            // equal.
            UserIdentity = userIdentity;
        }


        // Public properties.

        public override CommandType CommandType
        {
            get { return CommandType.Reindex; }
        }

        public GuidIdentity UserIdentity
        {
            get; private set;
        }


        // Operators.

        public static bool operator ==(ReindexClientCommand left, ReindexClientCommand right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(ReindexClientCommand left, ReindexClientCommand right)
        {
            return !object.Equals(left, right);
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

            return Equals((ReindexClientCommand)obj);
        }

        public override Int32 GetHashCode()
        {
            unchecked
            {
                // The base hash is always 0, so the result is 0 * 397 ^ h = h, the hash of
                // UserIdentity, or 0 when the identity is null.
                int hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ (UserIdentity != null ? UserIdentity.GetHashCode() : 0);
                return hashCode;
            }
        }


        // Methods.

        protected bool Equals(ReindexClientCommand other)
        {
            // base.Equals(other) binds to ClientCommand's protected overload and compares the
            // command types before the identities.
            return base.Equals(other) && object.Equals(UserIdentity, other.UserIdentity);
        }
    }
}
