/*
 * Root of the notification hierarchy. It holds the type, Id, state, time and the saved and shown
 * flags, and each concrete subclass must produce its own DTO.
 */
using System;

using Sync.Desktop.Core.Contacts;
using Sync.Desktop.Core.Notification.Dto;

namespace Sync.Desktop.Core.Notification.NotificationEvents
{
    public abstract class NotificationEvent
    {
        protected NotificationEvent(NotificationEventType notificationEventType, Guid id, NotificationEventState notificationEventState, DateTime dateTime)
        {
            NotificationEventState = notificationEventState;
            DateTime = dateTime;
            Id = id;

            NotificationEventType = notificationEventType;
        }

        public NotificationEventType NotificationEventType { get; private set; }

        public Guid Id { get; private set; }

        /// <summary>
        /// Together with DateTime and Id, this is a sort key in NotificationMap. While a
        /// notification is stored there, change it through UpdateNotificationState so that it is
        /// reinserted in the right place.
        /// </summary>
        public NotificationEventState NotificationEventState { get; set; }

        public DateTime DateTime { get; set; }

        public bool IsSaved { get; set; }

        public bool IsShown { get; set; }

        public override string ToString()
        {
            return string.Format("IsShown: {0}, IsSaved: {1}, NotificationEventType: {2}, Id: {3}, NotificationEventState: {4}, DateTime: {5}"
                , IsShown, IsSaved, NotificationEventType, Id, NotificationEventState, DateTime);
        }

        /// <summary>
        /// Subclasses use the manager to resolve user display names where their DTO needs one.
        /// </summary>
        public abstract NotificationDto  ConvertToDto(IOrganizationManager organizationManager);
    }
}
