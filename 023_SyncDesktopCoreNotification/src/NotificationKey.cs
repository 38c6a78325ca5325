/*
 * Gives keys value equality: two keys match when their paths compare equal through object.Equals
 * and their event kinds are the same, and the hash code mixes the same two fields.
 */
using System;

using Sync.Common.Entities.FileSystem;

namespace Sync.Desktop.Core.Notification
{
    internal class NotificationKey
    {
        public NotificationKey(ServerPath serverPath, NotificationEventType notificationEventType)
        {
            ServerPath = serverPath;
            NotificationEventType = notificationEventType;
        }

        #region Properties

        public ServerPath ServerPath { get; private set; }

        public NotificationEventType NotificationEventType { get; private set; }

        #endregion

        #region Comparison operators

        public static bool operator ==(NotificationKey left, NotificationKey right)
        {
            // object.Equals returns true for two nulls, false when only one is null, and otherwise
            // calls the overridden Equals.
            return object.Equals(left, right);
        }

        public static bool operator !=(NotificationKey left, NotificationKey right)
        {
            return !object.Equals(left, right);
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requiring the exact same type keeps equality symmetric between a key and any
            // subclass instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((NotificationKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply by 397 wrap on overflow instead of throwing; a null
                // path hashes as 0.
                return ((ServerPath != null ? ServerPath.GetHashCode() : 0) * 397) ^ (int)NotificationEventType;
            }
        }

        /// <summary>
        /// Assumes other is non-null, which the public Equals checks before calling here.
        /// </summary>
        protected bool Equals(NotificationKey other)
        {
            return object.Equals(ServerPath, other.ServerPath) && NotificationEventType == other.NotificationEventType;
        }
    }
}
