/*
 * Event data reporting that processing a share invitation failed, pairing the affected
 * notification DTO with the exception that was thrown.
 */
using System;
using Sync.Desktop.Core.Notification.Dto;

namespace Sync.Desktop.Core.Notification.EventArgs
{
    public class ShareInvitationProcessRequestFailedEventArgs : NotificationManagerEventArgs
    {
        public ShareInvitationProcessRequestFailedEventArgs(NotificationDto notificationEventDto, Exception exception)
        {
            NotificationEventDto = notificationEventDto;
            Exception = exception;
        }

        public NotificationDto NotificationEventDto { get; private set; }

        public Exception Exception { get; private set; }
    }
}
