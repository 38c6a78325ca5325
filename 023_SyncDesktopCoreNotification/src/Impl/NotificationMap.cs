/*
 * Keeps item notifications in three collections that must stay in step: a sorted set giving
 * display order, a dictionary keyed by server path and event type, and a dictionary keyed by Id.
 * Adds, removes and state changes go through this class so all three agree. Ready notifications
 * sort first, so the ready-only queries read from the front and stop at the first entry that is
 * not ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sync.Common.Utils.Extensions;
using Sync.Desktop.Core.Notification.EventArgs;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl
{
    internal class NotificationMap
    {
        private class NotificationComparer : IComparer<NotificationEvent>
        {
            /// <summary>
            /// Orders by readiness, then invitations first, then newest DateTime first. Revisioned
            /// notifications on the same path identity then sort by highest Revision first, and a
            /// descending Id breaks any remaining tie, so distinct notifications never compare
            /// equal and the set keeps both. Example: x at revision 5 and y at revision 7, both
            /// Ready with the same time, give 7.CompareTo(5) = 1, so revision 7 sorts first.
            /// </summary>
            public int Compare(NotificationEvent x, NotificationEvent y)
            {
                if (x == y)
                    return 0;

                if (x.NotificationEventState == NotificationEventState.Ready && y.NotificationEventState != NotificationEventState.Ready)
                    return -1;

                if (x.NotificationEventState != NotificationEventState.Ready && y.NotificationEventState == NotificationEventState.Ready)
                    return 1;

                if (x.NotificationEventType == NotificationEventType.InvitationToSharedFolder && y.NotificationEventType != NotificationEventType.InvitationToSharedFolder)
                    return -1;

                if (x.NotificationEventType != NotificationEventType.InvitationToSharedFolder && y.NotificationEventType == NotificationEventType.InvitationToSharedFolder)
                    return 1;

                var forDatetimeCompare = y.DateTime.CompareTo(x.DateTime);
                if (forDatetimeCompare != 0)
                    return forDatetimeCompare;

                var compareResult = 0;

                if (x is RevisionedItemNotification && y is RevisionedItemNotification &&
                    ((ItemNotification)x).ServerPath.Identity == ((ItemNotification)y).ServerPath.Identity)
                    compareResult = ((RevisionedItemNotification)y).Revision.CompareTo(((RevisionedItemNotification)x).Revision);

                return compareResult == 0 ? y.Id.CompareTo(x.Id) : compareResult;
            }
        }

        /// <summary>
        /// Exceeding this cap only raises NotificationOutdated; nothing is removed here.
        /// </summary>
        private const int MaxNotificationCount = 1000;

        private readonly SortedSet<NotificationEvent> notifications = new SortedSet<NotificationEvent>(new NotificationComparer());

        private readonly Dictionary<NotificationKey, NotificationEvent> itemNotificationEventMap = new Dictionary<NotificationKey, NotificationEvent>();

        private readonly Dictionary<Guid, NotificationEvent> notificationEventGuidMap = new Dictionary<Guid, NotificationEvent>();

        public event EventHandler<NotificationOutdatedEventArgs> NotificationOutdated;

        /// <summary>
        /// Only ItemNotification instances are stored and any other event is ignored. A second item
        /// with the same server path and event type, or a reused Id, makes Dictionary.Add throw.
        /// </summary>
        public void AddNotification(NotificationEvent notificationEvent)
        {
            if (notificationEvent is ItemNotification)
            {
                var itemNotificationEvent = (ItemNotification)notificationEvent;

                itemNotificationEventMap.Add(itemNotificationEvent.GetNotificationKey(), itemNotificationEvent);
                notificationEventGuidMap.Add(notificationEvent.Id, notificationEvent);

                notifications.Add(notificationEvent);

                if (notifications.Count > MaxNotificationCount)
                {
                    // Max is the entry that sorts last, such as the oldest non-ready,
                    // non-invitation notification. It stays in the map until RemoveNotification is
                    // called.
                    this.RaiseEvent(NotificationOutdated, new NotificationOutdatedEventArgs(notifications.Max));
                }
            }
        }

        /// <summary>
        /// An unknown Id makes the indexer throw KeyNotFoundException before any collection
        /// changes.
        /// </summary>
        public void RemoveNotification(Guid notificationId)
        {
            var notification = notificationEventGuidMap[notificationId];
            notificationEventGuidMap.Remove(notificationId);
            notifications.Remove(notification);

            if (notification is ItemNotification)
            {
                itemNotificationEventMap.Remove(((ItemNotification)notification).GetNotificationKey());
            }
        }

        /// <summary>
        /// State is a sort key, so the entry is taken out before the change and put back after it.
        /// Changing it in place would leave the set misordered. Notifications that are not in the
        /// set are left untouched.
        /// </summary>
        public void UpdateNotificationState(NotificationEvent notification, NotificationEventState state)
        {
            if (notifications.Remove(notification))
            {
                notification.NotificationEventState = state;
                notifications.Add(notification);
            }
        }

        public ItemNotification FindByKey(NotificationKey key)
        {
            NotificationEvent notification;
            itemNotificationEventMap.TryGetValue(key, out notification);

            return notification as ItemNotification;
        }

        public NotificationEvent FindById(Guid notificationEventId)
        {
            NotificationEvent notification;
            notificationEventGuidMap.TryGetValue(notificationEventId, out notification);

            return notification;
        }

        public IEnumerable<NotificationEvent> GetReadyNotificationsSorted()
        {
            // The result is lazy and reflects the set at enumeration time.
            return notifications.TakeWhile(n => n.NotificationEventState == NotificationEventState.Ready);
        }

        public void MarkNotificationsAsShown()
        {
            // IsShown is not a sort key, so it can be set in place without reinserting.
            notifications.TakeWhile(n => n.NotificationEventState == NotificationEventState.Ready).Where(e => !e.IsShown).ForEach(e => e.IsShown = true);
        }
    }
}
