/*
 * Root of every notification DTO: each subclass passes its fixed event type, an id and a timestamp
 * up. The abstract override forces each subclass to supply its own ToString.
 */
using System;
using Sync.Common.Entities.FileSystem;
using Sync.Common.Entities.Identities;

namespace Sync.Desktop.Core.Notification.Dto
{
    public abstract class NotificationDto
    {
        protected NotificationDto(NotificationEventType notificationEventType, Guid id, DateTime eventDateTime)
        {
            EventDateTime = eventDateTime;
            Id = id;
            NotificationEventType = notificationEventType;
        }

        public NotificationEventType NotificationEventType { get; private set; }

        public Guid Id { get; private set; }

        public DateTime EventDateTime { get; private set; }

        public abstract override string ToString();
    }
}
