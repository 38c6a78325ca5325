/*
 * Item notification that also records the acting user and a server revision. NotificationMap uses
 * Revision to order notifications on the same path identity, newest revision first.
 */
using System;

using Sync.Common.Contracts;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public abstract class RevisionedItemNotification : ItemNotification
    {
        /// <summary>
        /// Requires a non-null user identity and a revision of at least 1, so a zero or negative
        /// revision is rejected at construction.
        /// </summary>
        protected RevisionedItemNotification(NotificationEventType notificationEventType, Guid id, NotificationEventState notificationEventState, DateTime dateTime, GuidIdentity userIdentity, ServerPath serverPath, long revision) : base(notificationEventType, id, notificationEventState, dateTime, serverPath)
        {
            Guard.NotNull(userIdentity, "userIdentity");
            Guard.Requires(revision > 0, "revision");

            Revision = revision;
            UserIdentity = userIdentity;
        }

        public long Revision { get; set; }

        public GuidIdentity UserIdentity { get; set; }

        public override string ToString()
        {
            return string.Format("{0}, Revision: {1}, UserIdentity: {2}", base.ToString(), Revision, UserIdentity);
        }
    }
}
