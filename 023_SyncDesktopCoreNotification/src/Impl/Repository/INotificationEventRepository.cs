/*
 * Storage contract for notification events: save or delete, optionally inside a caller's
 * transaction, and enumerate every stored event.
 */
using System;
using System.Collections.Generic;
using Sync.Desktop.Core.Common.Repository;
using Sync.Desktop.Core.Notification.NotificationEvents;

namespace Sync.Desktop.Core.Notification.Impl.Repository
{
    public interface INotificationEventRepository
    {
        void SaveNotificationEvent(NotificationEvent notificationEvent, ITransactionAdapter transaction = null);

        /// <summary>
        /// Deletes by the event's id rather than by the event object.
        /// </summary>
        void DeleteNotificationEvent(Guid notificationEventId, ITransactionAdapter transaction = null);

        IEnumerable<NotificationEvent> GetNotificationEvents();
    }
}
